/*
 * Collection of SavableValueDef items; all behavior comes from SavableCollection.
 */
namespace Tortevio.Savable
{
    public class SavableValueDefs : SavableCollection<SavableValueDef, SavableValueDefs>
    {
    }
}
