/*
 * Points a ClsSqlHelper at the K32Erp section of HXErp.ini in the application folder. After the
 * base constructor runs, its server, database, user and password are reassigned from that section.
 */
using Pub_Class;

namespace SQLHelper
{
    public class ClsCNK32 : ClsSqlHelper
    {


        public ClsCNK32()
            : base()
        {



            sServer = ClsIni.ReadIni("K32Erp", "Server", ClsPub.AppPath + "/HXErp.ini");
            sDataBase = ClsIni.ReadIni("K32Erp", "DataBase", ClsPub.AppPath + "/HXErp.ini");
            sUser = ClsIni.ReadIni("K32Erp", "UserName", ClsPub.AppPath + "/HXErp.ini");
            sPassword = ClsIni.ReadIni("K32Erp", "PassWord", ClsPub.AppPath + "/HXErp.ini");

        }
    }


}
