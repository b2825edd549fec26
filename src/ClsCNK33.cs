/*
 * Points a ClsSqlHelper at the K33Erp section of HXErp.ini in the application folder. After the
 * base constructor runs, its server, database, user and password are reassigned from that section.
 */
using Pub_Class;

namespace SQLHelper
{
    public class ClsCNK33 : ClsSqlHelper
    {


        public ClsCNK33()
            : base()
        {



            sServer = ClsIni.ReadIni("K33Erp", "Server", ClsPub.AppPath + "/HXErp.ini");
            sDataBase = ClsIni.ReadIni("K33Erp", "DataBase", ClsPub.AppPath + "/HXErp.ini");
            sUser = ClsIni.ReadIni("K33Erp", "UserName", ClsPub.AppPath + "/HXErp.ini");
            sPassword = ClsIni.ReadIni("K33Erp", "PassWord", ClsPub.AppPath + "/HXErp.ini");

        }
    }


}
