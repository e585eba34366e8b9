namespace USB2550HidTest.Forms
{
    /// <summary>
    /// Ids of the vendor extension unit controls.
    /// </summary>
    public enum ValmenoXuId
    {
        VALMENO_XU_LED_SET = 11,
        VALMENO_XU_VALMENO_INFOMATION = 12
    }
}
