// Stored as an int in SerializableUserData.firstDailyState; a record without it reads as Null.
public enum FirstDailyState
{
    Null,
    Not_Shown,
    Ignored,
    Failed,
    Cleared,
}
