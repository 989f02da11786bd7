/*
 * Persists a single integer position in a companion file named after the given path plus ".cnt",
 * reads it back, and deletes that file on request.
 */
using System.IO;

namespace blazeDBInterface
{
    internal class FileReadRecoveryLocation
    {
       private string _saveLocationFileName;

       private string savelocationFileName
       {
           get
           {
               return _saveLocationFileName;
           }
           set 
           { 
               // For example, "data.log" is stored as "data.log.cnt".
               _saveLocationFileName = value + ".cnt"; 
            }
       }

       public FileReadRecoveryLocation(string filepath)
        {
            savelocationFileName = filepath;
        }

        public bool SaveRecoveryLocation(int committedLocationLimit)
        {
            // FileMode.Create overwrites any earlier position; the method either returns true or
            // throws.
            using (StreamWriter writer = new StreamWriter(new FileStream( savelocationFileName, FileMode.Create, FileAccess.Write, FileShare.None)))
            {
                writer.WriteLine(committedLocationLimit);
            }
            return true;
        }

        public int GetRecoveryLocation()
        {
            // Returns -1 when there is no record. A file whose first line is not an integer yields
            // 0, because TryParse sets the out value to 0 on failure.
            int ret = -1;
            if (File.Exists(savelocationFileName))
            {
                using (StreamReader reader = new StreamReader(new FileStream(savelocationFileName, FileMode.Open, FileAccess.Read, FileShare.None)))
                {
                    int.TryParse(reader.ReadLine(), out ret);
                }
            }
            return ret;
        }

        public void RemoveRecoveryRecord()
        {
            if (File.Exists(savelocationFileName))
            {
                File.Delete(savelocationFileName);
            }
        }
    }
}
