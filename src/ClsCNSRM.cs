/*
 * Points a ClsSqlHelper at the SRM section of HXErp.ini in the application folder. After the base
 * constructor runs, its server, database, user and password are reassigned from that section.
 */
using Pub_Class;

namespace SQLHelper
{
    public class ClsCNSRM : ClsSqlHelper
    {


        public ClsCNSRM()
            : base()
        {



            sServer = ClsIni.ReadIni("SRM", "Server", ClsPub.AppPath + "/HXErp.ini");
            sDataBase = ClsIni.ReadIni("SRM", "DataBase", ClsPub.AppPath + "/HXErp.ini");
            sUser = ClsIni.ReadIni("SRM", "UserName", ClsPub.AppPath + "/HXErp.ini");
            sPassword = ClsIni.ReadIni("SRM", "PassWord", ClsPub.AppPath + "/HXErp.ini");

        }
    }


}
