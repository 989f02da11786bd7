// Stands in for Microsoft.TeamFoundation.WorkItemTracking.Client of the TFS client libraries and for
// the server's work item store, which no registry serves and which cannot run here. Work items come
// from the data file (see TfsDataFile.cs); queries run through WiqlQuery.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// The work items of one collection.
    /// </summary>
    public sealed class WorkItemStore
    {
        public WorkItemStore(TfsTeamProjectCollection teamProjectCollection)
        {
            if (teamProjectCollection == null)
            {
                throw new ArgumentNullException("teamProjectCollection");
            }
            TeamProjectCollection = teamProjectCollection;
        }

        public TfsTeamProjectCollection TeamProjectCollection { get; private set; }

        internal List<IDictionary<string, string>> ReadWorkItems()
        {
            return TfsDataFile.ReadWorkItems(TeamProjectCollection.Uri);
        }
    }

    /// <summary>
    /// A WIQL query over a store, checked when it is built and run against the current data file.
    /// </summary>
    public sealed class Query
    {
        private readonly WiqlQuery wiqlQuery;

        /// <summary>
        /// Parses the query and resolves its @parameters from the context; ValidationException when
        /// the text is outside the served WIQL, or names an unknown field or parameter.
        /// </summary>
        public Query(WorkItemStore store, string wiql, IDictionary context, bool dayPrecision)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }
            if (wiql == null)
            {
                throw new ArgumentNullException("wiql");
            }
            WorkItemStore = store;
            QueryString = wiql;
            DayPrecision = dayPrecision;
            var knownFields = new HashSet<string>(WiqlQuery.SystemFields, StringComparer.OrdinalIgnoreCase);
            knownFields.UnionWith(store.ReadWorkItems().SelectMany(item => item.Keys));
            wiqlQuery = new WiqlQuery(wiql, context, dayPrecision, knownFields);
        }

        public WorkItemStore WorkItemStore { get; private set; }

        public string QueryString { get; private set; }

        public bool DayPrecision { get; private set; }

        /// <summary>
        /// Re-reads the store and returns the matching work items in the query's order (by id
        /// when it gives none).
        /// </summary>
        public WorkItemCollection RunQuery()
        {
            var items = wiqlQuery.Run(WorkItemStore.ReadWorkItems());
            return new WorkItemCollection(items.Select(fields => new WorkItem(fields)).ToList());
        }
    }

    /// <summary>
    /// The result of a query.
    /// </summary>
    public sealed class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly List<WorkItem> items;

        internal WorkItemCollection(List<WorkItem> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public WorkItem this[int index]
        {
            get { return items[index]; }
        }

        public IEnumerator<WorkItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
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
        /// The last change, in local time as the real client gives it; MinValue when the item has none.
        /// </summary>
        public DateTime ChangedDate
        {
            get
            {
                var value = this["System.ChangedDate"];
                return value == null ? DateTime.MinValue : ((DateTime)value).ToLocalTime();
            }
        }

        public string Title
        {
            get { return (string)this["System.Title"]; }
        }

        public string State
        {
            get { return (string)this["System.State"]; }
        }

        /// <summary>
        /// A field's value by reference or friendly name: a DateTime (UTC) for dates, a double for
        /// numbers, else the text; null when the item does not have the field.
        /// </summary>
        public object this[string name]
        {
            get
            {
                var reference = TfsDataFile.FieldReference(name);
                string raw;
                return fields.TryGetValue(reference, out raw) && raw.Length > 0 ? WiqlQuery.ValueOf(reference, raw) : null;
            }
        }
    }
}
