using System.ServiceModel;
using System.Windows.Forms;

namespace RPGWorldServer
{
    [ServiceContract]
    public interface IRPGWorldServerService
    {
        [OperationContract]
        int TestConnection();
    }

    /// <summary>
    /// Hosted at ListenOn. The management server calls TestConnection back to see that it can
    /// reach this machine, and gets this world server's WorldServerID.
    /// </summary>
    public class RPGWorldServerService : IRPGWorldServerService
    {
        public int TestConnection()
        {
            Form1 myForm = (Form1)Application.OpenForms["Form1"];
            return myForm.WorldServerID;
        }
    }
}
