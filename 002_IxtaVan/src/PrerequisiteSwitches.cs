using System;
namespace IxtaVan
{
    [Serializable]
    public class PrerequisiteSwitches
    {
        /// <summary>
        /// Named the ChooseBy prerequisite of a cluster by the members below.
        /// </summary>
        string defaulPrereq;
        string[] prerequisites;

        /// <summary>
        /// There may or may not be prerequisites,especially when they fall
        /// under the one prerequisite parent control.
        /// </summary>
        /// <param name="defPrereq">ChooseByPrereq</param>
        /// <param name="arguments">prerequisites</param>
        public PrerequisiteSwitches(string defPrereq, params string[] arguments)
        {
            defaulPrereq = defPrereq;
            prerequisites = arguments;
        }

        /// <summary>
        /// Returns the ChoosebyPrerequiste in a prerequisite cluster
        /// </summary>
        public string DefaultPrerequiste
        {
            get
            {
                return defaulPrereq;
            }
        }

        /// <summary>
        /// Returns all other prerequisites in a prerequisites cluster
        /// </summary>
        public string[] AlternatePrerequistes
        {
            get
            {
                // The stored array itself is returned, so changes made by a caller are seen by
                // this object.
                return prerequisites;
            }
        }

    }
}
