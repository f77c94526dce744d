/*
 * Holds the main menu's connection-management part, built once from the main view model.
 */
namespace Valnevia.Journal.Viewer.ViewModel.Menu
{
    /// <summary>
    /// Главное меню окна журнала.
    /// </summary>
    class MainMenuViewModel
    {
        public MainMenuViewModel(MainViewModel mainVm)
        {
            ConnectionsManagement = new ConnectionsManagementViewModel(mainVm);
        }

        public ConnectionsManagementViewModel ConnectionsManagement { get; }
    }
}
