namespace Submittal_Document.App_Code
{
    /// <summary>
    /// One PDF part of a submittal document and its place in the merge.
    /// </summary>
    public class FileList
    {
        public string filePath { get; set; }
        public int order { get; set; }
    }
}
