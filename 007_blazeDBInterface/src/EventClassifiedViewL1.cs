/*
 * Row type for the dbo.EventClassifiedViewL1 mapping, which carries an event's date, user id,
 * name, type and artifact reference together with an optional classification and point value.
 * Unlike the table entities, it implements no change notification: setters only compare values,
 * call the partial Changing and Changed hooks and store the field. No column is marked as a
 * primary key, so LINQ to SQL can query these rows but cannot insert, update or delete them. Each
 * setter still skips equal values, so hooks run only on real changes.
 */
namespace blazeDBInterface
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System;
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.EventClassifiedViewL1")]
	public partial class EventClassifiedViewL1
	{
		
		private int _Id;
		
		private System.DateTime _EventDate;
		
		private int _UIID;
		
		private string _EventName;
		
		private string _TypeName;
		
		private string _ArtifactReference;
		
		private string _Classification;
		
		/// <summary>
		/// The column allows NULL, so a row without a point value reads as null rather than 0.
		/// </summary>
		private System.Nullable<int> _Points;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnIdChanging(int value);
    partial void OnIdChanged();
    partial void OnEventDateChanging(System.DateTime value);
    partial void OnEventDateChanged();
    partial void OnUIIDChanging(int value);
    partial void OnUIIDChanged();
    partial void OnEventNameChanging(string value);
    partial void OnEventNameChanged();
    partial void OnTypeNameChanging(string value);
    partial void OnTypeNameChanged();
    partial void OnArtifactReferenceChanging(string value);
    partial void OnArtifactReferenceChanged();
    partial void OnClassificationChanging(string value);
    partial void OnClassificationChanged();
    partial void OnPointsChanging(System.Nullable<int> value);
    partial void OnPointsChanged();
    #endregion
		
		public EventClassifiedViewL1()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Here Id is a plain Int column, neither a key nor database generated.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="Int NOT NULL")]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this._Id = value;
					this.OnIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventDate", DbType="DateTime NOT NULL")]
		public System.DateTime EventDate
		{
			get
			{
				return this._EventDate;
			}
			set
			{
				if ((this._EventDate != value))
				{
					this.OnEventDateChanging(value);
					this._EventDate = value;
					this.OnEventDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UIID", DbType="Int NOT NULL")]
		public int UIID
		{
			get
			{
				return this._UIID;
			}
			set
			{
				if ((this._UIID != value))
				{
					this.OnUIIDChanging(value);
					this._UIID = value;
					this.OnUIIDChanged();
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
					this._EventName = value;
					this.OnEventNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TypeName", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
		public string TypeName
		{
			get
			{
				return this._TypeName;
			}
			set
			{
				if ((this._TypeName != value))
				{
					this.OnTypeNameChanging(value);
					this._TypeName = value;
					this.OnTypeNameChanged();
				}
			}
		}
		
		/// <summary>
		/// VarChar(MAX) has no fixed width, so no length limit applies to this value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArtifactReference", DbType="VarChar(MAX)")]
		public string ArtifactReference
		{
			get
			{
				return this._ArtifactReference;
			}
			set
			{
				if ((this._ArtifactReference != value))
				{
					this.OnArtifactReferenceChanging(value);
					this._ArtifactReference = value;
					this.OnArtifactReferenceChanged();
				}
			}
		}
		
		/// <summary>
		/// May be null here, unlike EventClassification.Classification, whose column is NOT NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Classification", DbType="VarChar(50)")]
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
					this._Classification = value;
					this.OnClassificationChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Points", DbType="Int")]
		public System.Nullable<int> Points
		{
			get
			{
				return this._Points;
			}
			set
			{
				// Nullable comparison treats null and null as equal but null and 0 as different,
				// so a change from null to 0 still runs the hooks.
				if ((this._Points != value))
				{
					this.OnPointsChanging(value);
					this._Points = value;
					this.OnPointsChanged();
				}
			}
		}
	}
}
#pragma warning restore 1591
