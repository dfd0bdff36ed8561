// Warnings shown once a session before an action.
public enum AlertType
{
    MobileDataCharge
}
