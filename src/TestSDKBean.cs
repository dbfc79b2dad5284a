/*
 * Declares an entry point with an empty body and a static log4net logger.
 */
using log4net;
namespace Brariza.Cobp.SDK
{ 
    public class TestSDKBean
    {

         private static ILog log = LogManager.GetLogger("TestSDKBean");
        
         public static void Main(string[] args)
         {
         }
       
    }
}
