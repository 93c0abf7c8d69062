namespace inPoint.Core.Plugins.SecureParams
{
    /// <summary> Object with plugin config </summary>
    public class SecureParamsConfig
    {
        /// <summary> Encoding secured parameter secret </summary>
        public string Secret { get; set; }
    }
} // namespace
