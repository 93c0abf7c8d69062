namespace inPoint.Common.Jobs
{
    /// <summary>Names shared by the scheduled jobs of inPoint.Jobs.</summary>
    public static partial class Constants
    {
        public static partial class LogNames
        {
            /// <summary>Prefix of the jobs' log4net logger names ("inPoint.Jobs." + job name).</summary>
            public const string JobCategoryNamePrefix = "inPoint.Jobs.";
        }
    }
}
