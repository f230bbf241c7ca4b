// Stand-in for the contract of the CadConnector plug-in that runs inside the CAD system (NX, CATIA V5).
// Only the member CadAdapter calls; the CAD side is played by the stand-in server (stubs/CadConnector/Server).
namespace CadConnector
{
    public interface CadConnectorInterface
    {
        void LoadFile(string filePath, string arg1, string arg2, bool flag1, bool flag2, bool flag3, bool flag4, bool flag5);
    }
}
