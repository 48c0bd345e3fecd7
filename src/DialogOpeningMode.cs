/*
 * Defines the three values add, edit and delete as DialogOpeningMode.
 */
namespace GardaNia
{
    public enum DialogOpeningMode { add, edit, delete }
}
