namespace wpcommon
{
    public interface IXMLResultParser
    {
        /// <summary>
        /// Implementers write the XML into the ref argument and return whether this succeeded.
        /// </summary>
        bool ProcessFileToXML(string fileName, ref string xml);
    }
}
