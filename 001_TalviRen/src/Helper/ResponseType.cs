/*
 * Response outcome codes with explicit values from 0 to 9; Unknown is the default zero.
 */
namespace TalviRen.Helper
{
    public enum ResponseType
    {
        Unknown = 0,
        Ok = 1,
        NotAuthed = 2,
        Abort = 3,
        Rejected = 4,
        Authenticated = 5,
        Registered = 6,
        Malformed = 7,
        Error = 8,
        Invalid = 9
    }
}
