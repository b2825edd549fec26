/*
 * Declares a ClsSqlHelper subclass whose constructor only runs the base constructor.
 */
using Pub_Class;

namespace SQLHelper
{
    public class ClsCN : ClsSqlHelper
    {


        public ClsCN(): base()
        {


          

        }

    }
}
