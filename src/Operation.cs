/// <summary>
/// Codes add, update and delete from 1, so default 0 names none.
/// </summary>
public enum Operation
{
    ADD = 1,
    UPDATE = 2,
    DELETE = 3
}
