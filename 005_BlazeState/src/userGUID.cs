using System;
using System.Linq;
using System.IO;
using LogFileControl;

namespace Blaze.State
{
    /// <summary>
    /// Class for managing user UUID, which is a Unique (no need for global Unique) ID
    /// for identifying users against their machines. A user may register in
    /// numberous machines, they have a single UUID.
    /// 
    /// For a slightly harsh warning read http://en.wikipedia.org/wiki/Globally_Unique_Identifier
    /// </summary>
    public class userGUID
    {
        /// <summary>
        /// Null until Initialize finds or creates a valid id; ToString returns this null before
        /// that, or when both loading and storing fail.
        /// </summary>
        private string _uguid = null;

        /// <summary>
        ///  Permitted operation for uGUID string
        /// </summary>
        private string uGUID { 
            get {
                if (_uguid != null) {
                    return _uguid;
                } else {
                    return null;
                }
            } 
            set {
                // Any value Guid.TryParse rejects, including null, is stored as null, so a getter
                // result that is not null is always a parseable GUID.
                if (this.checkGUID(value))
                    _uguid = value;
                else
                    _uguid = null;
            } 
        }

        private string userkeyfile = null;

        /// <summary>
        /// Plain simple constructor, we need file to make the thing work
        /// </summary>
        public userGUID()
        {
        }

        /// <summary>
        /// This is important constructor... 
        /// </summary>
        /// <param name="directoryPath"></param>
        public userGUID(string directoryPath) { userkeyfile = Path.Combine(directoryPath, "userkey.res"); }

        /// <summary>
        /// Returns UGUID
        /// </summary>
        /// <returns>user's guid</returns>
        public override string ToString() { return uGUID; }

        /// <summary>
        /// Generates a user unique ID/hash.
        /// 
        /// First the user is looked up in the userkeyfile, if that fails, then a new hash/UGUID/GUID
        /// is created and it is stored in the userkeyfile.
        /// 
        /// </summary>
        /// <param name="directoryPath">path in which we try to find the unique global ID</param>
        public void Initialize(string directoryPath)
        {
            if (directoryPath != null)
            {
                // Initialize replaces any path given to the constructor, so the constructor path
                // alone never loads or creates an id.
                userkeyfile = Path.Combine(directoryPath, "userkey.res");
                // if we cannot load the GUID, we need to create one and store it in userkeyfile
                if (loadGUID() == false)
                {
                    // I need to create a new GUID and store it in the userkeyfile
                    uGUID = System.Guid.NewGuid().ToString();
                    // The return value is ignored; if the write fails, storeGUID clears _uguid and
                    // the id stays null for this run.
                    storeGUID(userkeyfile);
                }
            }
            else
                mylogger.Error("Unable to create UUID with null directory path");
        }

        /// <summary>
        /// Local way of checking a guid's validity in terms of compatibility with this software...
        /// </summary>
        /// <param name="candidate">string in which we try to find a GUID object</param>
        /// <returns></returns>
        private bool checkGUID(string candidate) {
            // Only the parse result is used; the stored text keeps the caller's exact format
            // rather than a normalised one.
            Guid candidateguid;
            return System.Guid.TryParse(candidate, out candidateguid);
        }

        /// <summary>
        /// Loading GUID from a file in given directory
        /// </summary>
        /// <returns>Loading has been successful or not</returns>
        private bool loadGUID () {
            bool loadsuccessful = false;
            if (File.Exists(userkeyfile)) {
                try {
                    string fileContent = System.IO.File.ReadAllText(userkeyfile);
                    // We need to eliminate possible newlines and spaces that we might not notice...
                    uGUID = fileContent.TrimEnd(new char[] { '\n', '\r',' ' });
                    if (uGUID == null) {
                        // The message says the file is deleted, but this branch only logs; the
                        // file stays and a new id is written over it afterwards.
                        mylogger.Info("problem reading uuid from userkey.res, file deleted");
                    } else {
                        loadsuccessful = true;
                    }
                }
                catch (IOException e) {
                    // Only IOException is caught; other failures such as
                    // UnauthorizedAccessException reach the caller of Initialize.
                    mylogger.Info("problem reading uuid from userkey.res, file deleted:" + e.ToString());
                }
            }
            return loadsuccessful;
        }

        /// <summary>
        /// Stores  GUID in a file in given directory
        /// </summary>
        /// <param name="userkeyfile">Target file to store the GUID in</param>
        /// <returns>Store operation</returns>
        private bool storeGUID(string userkeyfile) {
            if( _uguid != null ) {
                try {
                    // WriteAllText replaces the whole file; the folder is made on first run.
                    Directory.CreateDirectory(Path.GetDirectoryName(userkeyfile));
                    System.IO.File.WriteAllText(userkeyfile, _uguid);
                    return true;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
                    // Clearing the id keeps the caller from using an identifier that was not
                    // persisted.
                    _uguid=null;
                    mylogger.Info("unable to store GUID for user in userkey.res " + e.ToString() );
                }
            }
            return false;
        }

        /// <summary>
        ///  Log manager to avoid null pointer exceptions
        /// </summary>
        private LogFileControl.Log4NetWrapper mylogger
        {
            get
            {
                // A new wrapper is built and set up on every access; the setter discards its
                // value.
                LogFileControl.Log4NetWrapper result = new LogFileControl.Log4NetWrapper();
                result.SetupLog("Blaze");
                return result;
            }
            set { }
        }
    }
}
