/*
 * Describes one file replacement rule as seven strings: a name, source and destination owner
 * GUIDs, a file name, minimum and maximum versions and a file list. Each property reads or writes
 * its own field with no checks, and every field starts null because the constructor sets nothing.
 */
namespace IxtaVan.Models
{
    public class ReplaceFilesDetails
    {
         #region datamembers


        string destownerguid;
        string filename;
        string name;
        /// <summary>
        /// Versions are kept as text; nothing here parses or compares them, so any ordering has to
        /// be done by the code that reads them.
        /// </summary>
        string minversion;
        string maxversion; 
        /// <summary>
        /// A single string; this class does not split it into individual files.
        /// </summary>
        string filelist;
        string sourceownerguid;
        #endregion

         #region Constructor

                public ReplaceFilesDetails()
        {

        }

        #endregion
        #region Propeties

        /// <summary>
        /// Name
        /// </summary>
        public string Name
         {
             get { return this.name; }
             set { this.name = value; }
         }

        /// <summary>
        /// DestOwnerGuid
        /// </summary>
         public string DestOwnerGuid
         {
             get { return this.destownerguid; }
             set { this.destownerguid = value; }
         }


         /// <summary>
         /// SourceOwnerGuid
         /// </summary>
        public string SourceOwnerGuid
         {
             get { return this.sourceownerguid; }
             set { this.sourceownerguid = value; }
         }

         /// <summary>
         /// FileName
         /// </summary>
         public string FileName
         {
             get { return this.filename; }
             set { this.filename = value; }
         }

        /// <summary>
        /// MinVer
        /// </summary>
         public string MinVer
         {
             get { return this.minversion; }
             set { this.minversion = value; }
         }

        /// <summary>
        /// MaxVer
        /// </summary>
         public string MaxVer
         {
             get { return this.maxversion; }
             set { this.maxversion = value; }
         }

         /// <summary>
         /// FileList
         /// </summary>
         public string FileList
         {
             get { return this.filelist; }
             set { this.filelist = value; }
         }

        #endregion



     
    }
}
