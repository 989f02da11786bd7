/*
 * Holds one user identity for a connection string and keeps it in step with the database. A
 * placeholder with Id -1 and nickname "unknown" can be set from a uuid first.
 * DoQueryToSetEstablishedUserIdentity then looks the uuid up, inserts a new row when none matches,
 * and replaces the placeholder, falling back to it on SQL or invalid-operation errors.
 * UpdateUserIdentity writes a new uuid and nickname to the row with the same Id. The
 * EstablishedUserIdentity setter raises change notices only for the fields that differ.
 */
using DRAVEVIO.Commons.Mvvm;
using System;
using System.Linq;

namespace blazeDBInterface
{
    public class UserIdentityViewModel : ViewModel
    {
        private String connectionString;
        #region UserIdentity model

        /// <summary>
        /// Starts null unless a uuid is given to a constructor or to Initialize.
        /// </summary>
        private UserIdentity _establishedUserIdentity;

        public UserIdentity EstablishedUserIdentity
        { 
            get { return _establishedUserIdentity; }

            set
            {
                // Four cases follow: null to null does nothing, null to a value raises all three
                // notices, value to value raises one notice per differing field, and value to null
                // throws.
                bool objectIsNull = (_establishedUserIdentity == null);
                bool valueIsNull = (value == null);
                if (objectIsNull && valueIsNull)
                {
                   // nothing to do but exit;
                }
                else if (objectIsNull & !valueIsNull)
                {
                    _establishedUserIdentity = value;
                    OnPropertyChanged("Id");
                    OnPropertyChanged("Uuid");
                    OnPropertyChanged("Nickname");
                }
                else if (!objectIsNull & !valueIsNull)
                {// overwriting existing with new id, new name, or both
                    // The held identity's uuid and nickname must be non-null here, since Equals is
                    // called on them. Example: same Id and uuid but a new nickname stores the
                    // value and raises only Nickname.
                    bool idDiffers = !_establishedUserIdentity.Id.Equals(value.Id);
                    bool uuidDiffers = !_establishedUserIdentity.uuid.Equals(value.uuid);
                    bool nickNameDiffers = !_establishedUserIdentity.nickname.Equals(value.nickname);
                    if (idDiffers || uuidDiffers || nickNameDiffers)
                    {
                        _establishedUserIdentity = value;
                        if (idDiffers)
                        {
                            OnPropertyChanged("Id");                            
                        }
                        if (uuidDiffers)
                        {
                            OnPropertyChanged("Uuid");                            
                        }
                        if (nickNameDiffers)
                        {
                            OnPropertyChanged("Nickname");
                        }
                    }
                }
                else 
                {
                    // Reached by any attempt to clear a set identity, such as Initialize(null)
                    // after an identity exists.
                    throw new InvalidOperationException("(Unreachable) Attempted to overwrite non-null EstablishedUserIdentity with null.");
                }
            }            
        }
        #endregion UserIdentity model
        #region public methods

        public static int DefaultId
        {
            // -1 is below zero, so a caller that tests for Id >= 0, as DBLogUpload does, can tell
            // that only the placeholder is held.
            get { return -1; }
        }
        public static String DefaultNickname
        {
            get { return "unknown"; }
        }

        /// <summary>
        /// Sets no identity; GetUserIdentityID returns DefaultId until Initialize or a query sets
        /// one.
        /// </summary>
        public  UserIdentityViewModel(String connectionString)
        {
            this.connectionString = connectionString;
           
        }

        public void Initialize(String uuid)
        {
            EstablishedUserIdentity = InitDefaultUserIdentity(uuid);
        }

        /// <summary>
        /// A null uuid sets no placeholder identity; the connection string is kept either way.
        /// </summary>
        public UserIdentityViewModel(String uuid, String connectionStringP)
        {
            if (uuid != null)
            {
                EstablishedUserIdentity = InitDefaultUserIdentity(uuid);
            }
            if (connectionStringP != null)
            {
                this.connectionString = connectionStringP;
            }
        }

        private static UserIdentity InitDefaultUserIdentity(String uuid)
        {
            UserIdentity newIdentity = null;
            if (uuid != null)
            {
                    // A new object each call, with Id -1, the given uuid and nickname "unknown".
                    newIdentity = new UserIdentity();
                    newIdentity.Id = UserIdentityViewModel.DefaultId;
                    newIdentity.uuid = uuid;
                    newIdentity.nickname = UserIdentityViewModel.DefaultNickname;
            }
            return newIdentity;
        }

        // convenience function during migration from old interface
        public int GetUserIdentityID()
        {
            if (EstablishedUserIdentity != null)
            {
                return EstablishedUserIdentity.Id;
            }
            return DefaultId;
        }

        public UserIdentity DoQueryToSetEstablishedUserIdentity(String uuid)
        {
            if (uuid != null)
            {// try the query and override the default uuid and uiid with presumably correct values.
                try
                {
                    // With no connection string the query returns null; if a placeholder is
                    // already set, the setter then throws InvalidOperationException, and the catch
                    // below restores the placeholder.
                    EstablishedUserIdentity = this.DoQueryForUserIdentity(uuid);
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    // if there's a SQL exception the default uuid and unknown uiid are already in place
                    EstablishedUserIdentity = InitDefaultUserIdentity(uuid);
            }
                catch (System.InvalidOperationException)
                {
                    // if there's an invalid operation exception with the query, fall back to the default identity
                    EstablishedUserIdentity = InitDefaultUserIdentity(uuid);
                }                
            }
            // A null uuid skips the query and returns whatever identity is already held.
            return EstablishedUserIdentity;
        }

        public UserIdentity DoQueryForUserIdentity(String uuid)
        {
            UserIdentity queriedUser = null;
            if (connectionString != null)
            {
                //read a user identity from the DB
                try
                {// try the query
                    using (blazeDBConnectionContext localBlazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // A uuid with no matching row is inserted with the default nickname, so
                        // looking up an unknown uuid also registers it.
                        queriedUser = localBlazeDBConnectionContext.blazeDBConnection.UserIdentities.FirstOrDefault(u => u.uuid == uuid);
                        if (queriedUser == null)
                        {// attempt to add a new user identity with this uuid and a default nickname
                            queriedUser = AddUser(uuid, DefaultNickname, localBlazeDBConnectionContext.blazeDBConnection);
                        }
                    }
                }
                catch (System.Data.SqlClient.SqlException sqlEx)
                {
                    // Both exception types are passed on so DoQueryToSetEstablishedUserIdentity
                    // can fall back to the placeholder; with no connection string, null is
                    // returned without a query.
                    throw sqlEx;
                }
                catch (System.InvalidOperationException ioEx)
                {
                    throw ioEx;
                }                
            }
            return queriedUser;
        }

        /// <summary>
        /// Apply the selections made in the UserIdentityPrompt form
        /// </summary>
        public void UpdateUserIdentity(UserIdentity updatedUserIdentity)
        {
            if (connectionString != null )
            {
                try
                {
                    using (blazeDBConnectionContext localblazeDBConnectionContext = new blazeDBConnectionContext(connectionString))
                    {
                        // Single throws InvalidOperationException when no row, or more than one,
                        // has this Id; that exception and SQL errors reach the caller.
                        UserIdentity toUpdate = localblazeDBConnectionContext.blazeDBConnection.UserIdentities.Single(i => i.Id == updatedUserIdentity.Id);
                        toUpdate.uuid = updatedUserIdentity.uuid;
                        toUpdate.nickname = updatedUserIdentity.nickname;
                        localblazeDBConnectionContext.blazeDBConnection.SubmitChanges();
                        // The held identity changes only after SubmitChanges succeeds, so a failed
                        // write leaves it as it was.
                        this.EstablishedUserIdentity = updatedUserIdentity;
                    }
                }
                catch (System.Data.SqlClient.SqlException sqlEx)
                {
                    throw sqlEx;
                }
                catch (System.InvalidOperationException ioEx)
                {
                    throw ioEx;
                }
            }
        }

        #endregion  public methods

        #region private methods

        private static UserIdentity AddUser(String uuid, String nickname, BlazeDBDataContext dc)
        {
            UserIdentity newUser = new UserIdentity();
            newUser.uuid = uuid;
            newUser.nickname = nickname;
            try
            {
                dc.UserIdentities.InsertOnSubmit(newUser);
                dc.SubmitChanges();
                // Reads the row back by uuid after the insert is submitted rather than returning
                // newUser, whose Id was never set here.
                return dc.UserIdentities.FirstOrDefault(u => u.uuid == uuid);
            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (System.InvalidOperationException ioEx)
            {
                throw ioEx;
            }
        }

        #endregion private methods
    }
}
