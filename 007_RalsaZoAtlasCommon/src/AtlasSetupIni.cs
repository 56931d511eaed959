namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// The setup INI of a silent installation: a section per service.
    /// </summary>
    public class AtlasSetupIni : IniFile
    {
        public AtlasSetupIni(string iniFileName) : base(iniFileName)
        {
        }
    }
}
