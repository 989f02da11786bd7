// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Client of the TFS client libraries and for
// the server's work item store, which no registry serves and which cannot run here. Work items come
// from the data file (see TfsDataFile.cs); queries run through WiqlQuery.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// The work items of one collection.
    /// </summary>
    public sealed class WorkItemStore
    {
        private readonly Uri collectionUri;

        internal WorkItemStore(Uri collectionUri)
        {
            this.collectionUri = collectionUri;
        }

        internal List<IDictionary<string, string>> ReadWorkItems()
        {
            return TfsDataFile.ReadWorkItems(collectionUri);
        }
    }

    /// <summary>
    /// A WIQL query over a store, checked when it is built and run against the current data file.
    /// </summary>
    public sealed class Query
    {
        private readonly WorkItemStore store;
        private readonly WiqlQuery wiqlQuery;

        /// <summary>
        /// Parses the query and resolves its @parameters from the context; ValidationException when
        /// the text is outside the served WIQL, or names an unknown field or parameter. Dates always
        /// compare to the tick: dayPrecision is not served.
        /// </summary>
        public Query(WorkItemStore store, string wiql, IDictionary context, bool dayPrecision)
        {
            this.store = store;
            var knownFields = new HashSet<string>(WiqlQuery.SystemFields, StringComparer.OrdinalIgnoreCase);
            wiqlQuery = new WiqlQuery(wiql, context, knownFields);
        }

        /// <summary>
        /// Re-reads the store and returns the matching work items in the data file's order.
        /// </summary>
        public WorkItemCollection RunQuery()
        {
            return new WorkItemCollection(store.ReadWorkItems().Where(wiqlQuery.Matches).Select(fields => new WorkItem(fields)).ToList());
        }
    }

    /// <summary>
    /// The result of a query.
    /// </summary>
    public sealed class WorkItemCollection : IEnumerable
    {
        private readonly List<WorkItem> items;

        internal WorkItemCollection(List<WorkItem> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// One work item, as read from the data file when the query ran.
    /// </summary>
    public sealed class WorkItem
    {
        private readonly IDictionary<string, string> fields;

        internal WorkItem(IDictionary<string, string> fields)
        {
            this.fields = fields;
        }

        public int Id
        {
            get { return int.Parse(fields["System.Id"], CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The last change, in local time as the real client gives it.
        /// </summary>
        public DateTime ChangedDate
        {
            get { return ((DateTime)WiqlQuery.ValueOf("System.ChangedDate", fields["System.ChangedDate"])).ToLocalTime(); }
        }
    }
}
