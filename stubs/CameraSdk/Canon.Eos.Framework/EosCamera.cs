// Stand-in for Canon.Eos.Framework's EosCamera, named by the project's dependency check only.
namespace Canon.Eos.Framework
{
    public class EosCamera
    {
    }
}
