using System;

namespace DRAVEVIO.MainApp
{
    // One of the classes that get auto generated when creating the blaze-plugin Visual studio package
    static class GuidList
    {
        /// <summary>
        /// These GUIDs must match the package and command set declared in the .vsct file, or the
        /// commands are not found.
        /// </summary>
        public const string guidMainAppPkgString = "0c176241-3252-4da5-9e23-cf6e349b0573";
        public const string guidMainAppCmdSetString = "c3334371-fc73-4a29-95c7-1df3a6f9f1a3";
        public const string guidToolWindowPersistanceString = "8b1bd9c6-d7c0-4b4f-8b7f-19d366ad4820";

        public static readonly Guid guidMainAppCmdSet = new Guid(guidMainAppCmdSetString);
    };
}
