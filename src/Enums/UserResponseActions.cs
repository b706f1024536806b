namespace CaltaRio.Enums
{
    /// <summary>
    /// Kinds of entries passed to Log.LogAudit; 1 writes an audit file, any other value an exception file.
    /// </summary>
    public enum UserResponseActions
    {
        EXCEPTION = 2
    }
}
