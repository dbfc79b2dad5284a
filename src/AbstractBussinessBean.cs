/*
 * Base class for business calls: each subclass supplies its CommonRequest, its SDKRequestHead and
 * a URL chosen by product ID, and stores its CommonResponse through setResp for later reads
 * through getResp.
 */
using Newtonsoft.Json;
using System;
namespace Brariza.Cobp.SDK
{
    public abstract class AbstractBussinessBean
    {
        public abstract CommonRequest getReq();
        public abstract CommonResponse getResp();
        public abstract void setResp(CommonResponse resp);
        public abstract string getUrl(String productID);

        public abstract SDKRequestHead getRequestHead();

        public String ReqToJsonString()
        {
            return "";
        }

        public void parseReponseJson(String json)
        {


        }


    }
}
