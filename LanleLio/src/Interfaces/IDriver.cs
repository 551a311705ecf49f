namespace LanleLio.Interfaces
{
    /// <summary>
    /// Marks a device driver that is not a LED driver (haptics, displays); nothing more is asked of it.
    /// </summary>
    public interface IDriver
    {
    }
}
