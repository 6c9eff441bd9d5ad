/*
 * Names six wizard stages, valued 0 (NotStarted) through 5 (Done) by declaration order.
 */
namespace CBProFirmwareUtils
{
    public enum WizardStep
    {
        NotStarted,
        InsertDrive,
        SelectDrive,
        EditSettings,
        EditProfiles,
        Done
    }
}
