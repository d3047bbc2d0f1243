namespace IxtaVan
{
    using System;
    using System.IO;

    /// <summary>
    /// Base setup would invoke this class to verify if the incoming directory path is valid
    /// The constructor doesn't need to have any arguments.
    /// Function Verify: Requires path name as string and returns a boolean value so that
    /// the user can act accordingly.
    /// </summary>
    internal class DirectoryVerification
    {
        /// <summary>
        /// Pathname checking based on http://support.microsoft.com/kb/q100108/
        /// </summary>
        /// <param name="DirectoryPath">Absolute Directory Path</param>
        /// <returns>true - if the directory path is valid, false - otherwise</returns>
        public bool VerifyDirectory(string DirectoryPath)
        {
            bool returnvalue = false;

            try
            {
                string target = DirectoryPath;

                char[] x = new char[] { '*', '?', '/' };
                // The checks run in order and the first match rejects: invalid or wildcard
                // characters or a forward slash, any doubled backslash (so UNC paths fail), a
                // colon after index 1, and a third character that is not a backslash. "C:\Apps"
                // passes them all, while "C:Apps" fails the last.
                if (target.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0 || target.IndexOfAny(x) >= 0)
                {
                    returnvalue = false;
                }
                else if (target.IndexOf("\\\\") >= 0)
                {
                    returnvalue = false;
                }
                else if (target.Length > 2 && target.IndexOf(':', 2) >= 0)
                {
                    returnvalue = false;
                }
                else if (target.Length > 2 && target.IndexOf('\\', 2, 1) == -1)
                {
                    returnvalue = false;
                }
                else
                {
                    // Paths of two characters or fewer skip the index checks, so "C:" reaches here
                    // and is accepted. A dotted folder such as "C:\App.v2" counts as having an
                    // extension and is rejected. A root of "\" has no drive.
                    if (Path.IsPathRooted(DirectoryPath))
                    {
                        if (!Path.HasExtension(DirectoryPath))
                        {
                            if (Path.GetPathRoot(DirectoryPath) != "\\" && !string.IsNullOrEmpty(Path.GetPathRoot(DirectoryPath)))
                            {
                                returnvalue = true;
                            }
                            else
                            {
                                returnvalue = false;
                            }
                        }
                        else
                        {
                            returnvalue = false;
                        }
                    }
                    else
                    {
                        returnvalue = false;
                    }
                }

                return returnvalue;
            }
            catch (System.Exception exception)
            {
                // repackage and throw
                System.Exception nge = new System.Exception(exception.Message);
                // A null path throws here and is rethrown as a plain Exception that keeps only the
                // message, not the original type or stack.
                throw nge;
            }
        }
    }
}
