/*
 * Maps one row of dbo.EventClassification, which gives an event name a classification, a level and
 * a point value. It also converts that row to and from an XML "Row" element. A setter skips a
 * value equal to the current one. Otherwise it calls the Changing hook, raises PropertyChanging,
 * stores the field, raises PropertyChanged and calls the Changed hook, which is how LINQ to SQL
 * change tracking sees edits. The XML path carries the four data columns but not Id.
 */
namespace blazeDBInterface
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System;
	using System.Xml.Linq;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.EventClassification")]
	public partial class EventClassification : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every change, since
		/// PropertyChanging here only signals that the row is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private string _EventName;
		
		private string _Classification;
		
		private int _ClassificationLevel;
		
		private int _Points;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnEventNameChanging(string value);
    partial void OnEventNameChanged();
    partial void OnClassificationChanging(string value);
    partial void OnClassificationChanged();
    partial void OnClassificationLevelChanging(int value);
    partial void OnClassificationLevelChanged();
    partial void OnPointsChanging(int value);
    partial void OnPointsChanged();
    #endregion
		
		public EventClassification()
		{
			OnCreated();
		}
		
		/// <summary>
		/// IDENTITY column: the database assigns it on insert, and AutoSync.OnInsert copies the new
		/// value back into this object after SubmitChanges.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				// Returning early on an equal value means assigning the current value raises no
				// events and leaves the row unmodified for change tracking.
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventName", DbType="VarChar(150) NOT NULL", CanBeNull=false)]
		public string EventName
		{
			get
			{
				return this._EventName;
			}
			set
			{
				if ((this._EventName != value))
				{
					this.OnEventNameChanging(value);
					this.SendPropertyChanging();
					this._EventName = value;
					this.SendPropertyChanged("EventName");
					this.OnEventNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Classification", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
		public string Classification
		{
			get
			{
				return this._Classification;
			}
			set
			{
				if ((this._Classification != value))
				{
					this.OnClassificationChanging(value);
					this.SendPropertyChanging();
					this._Classification = value;
					this.SendPropertyChanged("Classification");
					this.OnClassificationChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ClassificationLevel", DbType="Int NOT NULL")]
		public int ClassificationLevel
		{
			get
			{
				return this._ClassificationLevel;
			}
			set
			{
				if ((this._ClassificationLevel != value))
				{
					this.OnClassificationLevelChanging(value);
					this.SendPropertyChanging();
					this._ClassificationLevel = value;
					this.SendPropertyChanged("ClassificationLevel");
					this.OnClassificationLevelChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Points", DbType="Int NOT NULL")]
		public int Points
		{
			get
			{
				return this._Points;
			}
			set
			{
				if ((this._Points != value))
				{
					this.OnPointsChanging(value);
					this.SendPropertyChanging();
					this._Points = value;
					this.SendPropertyChanged("Points");
					this.OnPointsChanged();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Every named child element must exist, or Element returns null and reading Value throws.
		/// Values go through the property setters, so events fire. A level or points text that does
		/// not parse as Int32 leaves that property at 0: "12" gives 12, but "twelve" gives 0.
		/// </summary>
		public EventClassification(XElement row)
		{
			EventName = (row.Element("EventName").Value);
			Classification = (row.Element("Classification").Value);
			int intHolder = 0;
			if(Int32.TryParse(row.Element("ClassificationLevel").Value, out intHolder))
				ClassificationLevel = intHolder;
			if(Int32.TryParse(row.Element("Points").Value, out intHolder))
				Points = intHolder;
		}

		/// <summary>
		/// Element names match those the XML constructor reads, so a row survives the round trip
		/// except for its Id, which a new object gets only on insert.
		/// </summary>
		public XElement ToXElement()
		{
			return new XElement("Row",
				new XElement("EventName", EventName),
				new XElement("Classification", Classification),
				new XElement("ClassificationLevel", ClassificationLevel.ToString()),
				new XElement("Points", Points.ToString()));
		}
	}
}
#pragma warning restore 1591
