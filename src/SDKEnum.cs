/*
 * Names each SDK error code as an enum member and keeps its message in a DescriptionAttribute. The
 * numeric values are the implicit 0 to 10 in declaration order, so inserting a member shifts the
 * values of every member after it.
 */
using System.ComponentModel;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// SDK错误码：成员名为错误码，Description为错误信息
    /// </summary>
    public enum SDKEnum
    {
        [Description("文件传输请求无响应")]
        SDK0000053,
        [Description("文件上传/下载参数为空")]
        SDK0000070,
        [Description("证书文件不存在")]
        SDK0100003,
        [Description("必输字段为空")]
        SDK0100004,
        [Description("待上传的文件不存在")]
        SDK0100007,
        [Description("开发者身份认证失败")]
        SDK0100011,
        [Description("报文加密失败")]
        SDK0100012,
        [Description("文件不存在")]
        SDK0100050,
        [Description("文件分片传输失败")]
        SDK0100055,
        [Description("分片文件合并失败")]
        SDK0100061,
        [Description("验签失败")]
        SDK0200011
    }
}
