namespace FlasherGui
{
    /// <summary>
    /// Names of the wizard's pages; Flasher keeps one page per name. None stands for no page.
    /// </summary>
    public enum WizardPageName
    {
        None,
        Splash,
        Welcome,
        Update,
        ConnectDevice,
        UnsupportedDevice,
        TooManyFailures,
        SelectFile,
        TypicalSummary,
        EULA,
        Progress,
        Success,
        Failure
    }
}
