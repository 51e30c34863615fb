using System.Threading.Tasks;

namespace App2
{
    /// <summary>
    /// A tab that reloads its data when the shown resident changes (agent mode on or off).
    /// </summary>
    public interface IResidentDependent
    {
        Task ReloadResident(int? fromInternalTabId);
    }
}
