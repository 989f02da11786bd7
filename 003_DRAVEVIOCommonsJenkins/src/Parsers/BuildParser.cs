/*
 * Turns a build's XML API document into a Build, reading each field from the first matching
 * descendant node. Status, revision and culprits fall back to defaults or alternate nodes, and
 * MakeDateTimeFromJavaTimestamp turns the millisecond timestamp into a UTC DateTime.
 */
using System;
using DRAVEVIO.Commons.Jenkins.Data;
using DRAVEVIO.Commons.Jenkins.Extensions;
using System.Xml;

namespace DRAVEVIO.Commons.Jenkins.Parsers
{
    /// <summary>
    /// Parses a build.
    /// </summary>
    public static class BuildParser
    {
        /// <summary>
        /// Parses the Xml document while looking for a build.
        /// </summary>
        /// <param name="node">The xml document to parse.</param>
        /// <returns>The build.</returns>
        public static Build Parse(XmlNode node)
        {
            BuildStatus parsedEnum = BuildStatus.FAILURE;
            // The result text is matched case-insensitively; a missing node yields an empty
            // string, which fails to parse, so Status becomes FAILURE.
            bool enumIsParsable = Enum.TryParse<BuildStatus>(node.GetValueOfFirstMatchAsString(".//result"), true, out parsedEnum);

            // Running uses bool.Parse, so a missing or non-boolean building node throws
            // FormatException.
            Build result = new Build()
            {
                Number = node.GetValueOfFirstMatchAsInteger(".//number"),
                Url = node.GetValueOfFirstMatchAsUri(".//url"),
                CreationTime = MakeDateTimeFromJavaTimestamp(node.GetValueOfFirstMatchAsLong(".//timestamp")),
                DisplayName = node.GetValueOfFirstMatchAsString(".//fullDisplayName"),
                Revision = node.GetValueOfFirstMatchAsString(".//lastBuiltRevision/SHA1"),
                Running = bool.Parse(node.GetValueOfFirstMatchAsString(".//building")),
                Status = enumIsParsable ? parsedEnum : BuildStatus.FAILURE,
            };

            // With no SHA1 found, fall back to changesetVersion; Revision stays empty if both are
            // absent.
            if(string.Empty.Equals(result.Revision))
            {
                result.Revision = node.GetValueOfFirstMatchAsString(".//changesetVersion");
            }

            XmlNodeList culprits = node.SelectNodes(".//culprit/fullName");
            // Without culprit entries, changeset authors are used as culprits.
            if(culprits.Count == 0)
            {
                culprits = node.SelectNodes(".//changeSet/item/author/fullName");
            }

            foreach(XmlNode culprit in culprits)
            {
                result.Culprits.Add(culprit.CloneNode(true).InnerText);
            }

            return result;
        }

        /// <summary>
        /// Converts from java timestamp to .net DateTime.
        /// </summary>
        /// <param name="javaTimestamp">The java timestamp.</param>
        /// <returns>The .net DateTime.</returns>
        private static DateTime MakeDateTimeFromJavaTimestamp(long javaTimestamp)
        {
            DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Milliseconds since the Unix epoch: 86400000 gives 1970-01-02 00:00, and a missing
            // timestamp (0) gives the epoch itself.
            result = result.AddMilliseconds(Convert.ToDouble(javaTimestamp));
            // Kind is Unspecified, which ToLocalTime treats as UTC; ToUniversalTime then returns
            // the same instant marked Kind Utc.
            result = result.ToLocalTime();
            result = result.ToUniversalTime();

            return result;
        }
    }
}
