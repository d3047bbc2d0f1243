namespace IxtaVan.NextGen
{
    /// <summary>
    /// Value of PREREQINFO.ExceedRequirement: 1 when the prerequisite has an "exceeds requirement"
    /// group (compared the same way in CollectStaticAndDynamicPrerequisities).
    /// </summary>
    public enum MpiExceedRequirement
    {
        mpiNotExceedRequirement = 0,
        mpiExceedRequirement = 1
    }
}
