namespace FenveVio
{
    /// <summary>
    /// The contract through which the host program loads a flashing plug-in and drives one burn.
    /// </summary>
    public interface IBurnMethod
    {
        double nProcessPersent { get; }

        int Init(BurnToolInfo oInfo);

        string GetVersion();

        int StartBurn();

        int BurnFailCover();

        int BurnSerialNumber();

        int BurnSerialNumberFailCover();
    }

    /// <summary>
    /// Tool settings that the host hands to Init.
    /// </summary>
    public class BurnToolInfo
    {
        public bool bIsNeedBurn;
        public bool bIsSerialBurn;
        public bool bIsVersionTool;
        public int nDurationSec;
        public string strBinSource;
        public string strBurnBin;
        public string strBurnExe;
        public string strDllName;
        public string strSerialConfig;
        public string strSerialExe;
    }

    /// <summary>
    /// Result of a burn: 1 is success, anything else is fail.
    /// </summary>
    public enum BurnInState
    {
        Fail,
        Success = 1
    }
}
