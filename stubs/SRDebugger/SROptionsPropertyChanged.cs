// Stand-in for SRDebugger (SRDebugger.Services): the delegate of SROptions.PropertyChanged.
namespace SRDebugger.Services
{
    public delegate void SROptionsPropertyChanged(object sender, string propertyName);
}
