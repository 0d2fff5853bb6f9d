namespace Submittal_Document.App_Code
{
    public static class MyGlobals
    {
        /// <summary>
        /// Numbers the downloaded files of a run, so that each download gets its own name.
        /// </summary>
        public static int idownloadfilenames = 0;
    }
}
