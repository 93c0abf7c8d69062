/*
 * ResultTree only holds one public root node and has no behavior of its own.
 */
using log4net;
using Nornenia;
using Nornenia.API;
using Ixvavik;
using System.Web;

namespace workplace.resultbox
{
    public class ResultTree
    {
        public UserTreeNode _root;

        public ResultTree() 
        { }
    }
}
