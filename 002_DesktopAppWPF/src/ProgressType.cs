namespace DesktopAppWPF
{
    /// <summary>
    /// Which progress window PageBase.ShowProgressWindow opens.
    /// </summary>
    public enum ProgressType
    {
        Indeterminate,
        OnlyOne,
        Two,
        Delete,
        Wait,
        WaitApkInstall
    }
}
