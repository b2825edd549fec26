/*
 * Points a ClsSqlHelper at the K3Erp section of HXErp.ini in the application folder. After the
 * base constructor runs, its server, database, user and password are reassigned from that section.
 */
using Pub_Class;

namespace SQLHelper
{
    public class ClsCNK3 : ClsSqlHelper
    {


        public ClsCNK3():base()
        {



            sServer = ClsIni.ReadIni("K3Erp", "Server", ClsPub.AppPath + "/HXErp.ini");
            sDataBase = ClsIni.ReadIni("K3Erp", "DataBase", ClsPub.AppPath + "/HXErp.ini");
            sUser = ClsIni.ReadIni("K3Erp", "UserName", ClsPub.AppPath + "/HXErp.ini");
            sPassword = ClsIni.ReadIni("K3Erp", "PassWord", ClsPub.AppPath + "/HXErp.ini");
         
        }
    }


}
