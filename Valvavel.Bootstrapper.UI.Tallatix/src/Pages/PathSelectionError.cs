/*
 * Lists the results of checking a selected path: None means the path passed, and every other
 * member names one reason to reject it, such as locality, length, characters, root placement or
 * free space.
 */
using System.Security.AccessControl;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public enum PathSelectionError
    {
        NoWriteAccess = 0, // Backward compatibility (unused)
        /// <summary>
        /// None is 1 rather than 0, so an unassigned value of this type reads as NoWriteAccess, not
        /// None.
        /// </summary>
        None = 1,
        NonlocalPath = 2,
        PathTooLong = 3,
        InvalidCharacter = 4,
        DirectOnRoot = 5,
        NotEnoughSpaceOnSystemDrive = 6,
        NotEnoughSpaceOnInstallDrive = 7,
        NotEnoughSpaceOnDataDrive = 8,
        NotEnoughSpaceOnDownloadDrive = 9,
        NotEnoughSpaceOnOneSelectedDrive = 10,
        FreeSpaceCouldNotBeDetermined = 11,
        FreeOrRequiredSpaceCouldNotBeDetermined = 12,
    }
}
