namespace Startup
{
    /// <summary>
    /// Owner type of LogList's DefaultTypes and LogDetailWindowStyle properties.
    /// </summary>
    public class LogView : LogList
    {
    }
}
