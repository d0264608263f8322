/*
 * Holds a settings model implementing ISettingsModel with an empty constructor.
 */
namespace IxteZo.SettingsModel
{
    internal class SettingsModel : ISettingsModel
    {
        public SettingsModel()
        {
        }
    }
}
