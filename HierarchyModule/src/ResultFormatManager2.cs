/*
 * Saves and loads result formats through DataAccess, either for a hierarchy level or for a whole
 * repository. The two save methods return the row count from the data layer. If it throws, they
 * log a warning together with the manager's ToString and return 0. The repository read has no
 * catch, so data-access exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using log4net;
using SearchBoxCommon;

namespace HierarchyModule
{
    public class ResultFormatManager2
    {
        private IDictionary formats;
        private DataAccess dataAccess;
        private static readonly ILog log = LogManager.GetLogger("ResultFormat");

        public ResultFormatManager2(DataAccess da)
        {
            dataAccess = da;
            formats = new HybridDictionary();
        }

        public int Add(int levelID, ResultFormat3 resultFormat)
        {
            // 0 is returned both when the update throws and when it reports no rows changed.
            int rows = 0;

            try
            {
                // Store result format
                rows = dataAccess.UpdateResultformat(levelID, resultFormat);
            }

            catch (Exception e)
            {
                log.Warn("ResultFormatManager: Add(int, ResultFormat) failed. Error:" + e.ToString());
                log.Warn(this.ToString());
            }

            return rows;
        }

        public int SaveRepositoryResultFormat(
            int repositoryID, 
            ResultFormat3 resultFormat)
        {
            // Same rule as Add: 0 means either a caught exception or no rows written.
            int rows = 0;

            try
            {
                // Store result format
                rows = dataAccess.UpdateRepositoryResultformat(repositoryID, resultFormat);
            }

            catch (Exception e)
            {
                log.Warn("ResultFormatManager: Add(int, ResultFormat) failed. Error:" + e.ToString());
                log.Warn(this.ToString());
            }

            return rows;
        }

        public void AddDefault(ResultFormat3 format)
        {
        }

        public ResultFormat3 GetRepositoryResultFormat(int repositoryID)
        {
            // Get result format
            ResultFormat3 format;
            // No try/catch here, unlike the save methods. A failing query propagates to the
            // caller.
            format = dataAccess.GetRepositoryResultFormat(repositoryID);
            
            return format;
        }
    }
}
