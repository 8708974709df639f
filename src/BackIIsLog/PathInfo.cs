namespace BackIIsLog
{
    /// <summary>
    /// One settings entry: the source and target folders and the backup rule.
    /// </summary>
    public class PathInfo
    {
        public string SourcePath;
        public string TargetPath;
        public string Poly;
    }
}
