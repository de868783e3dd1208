using System.Threading.Tasks;
namespace GTA5ModInstaller.ViewModels;
public partial class OivInstallerViewModel : BaseViewModel
{
    public Task ProcessIncomingOivFileOrArchiveAsync(string path) => Task.CompletedTask;
}
