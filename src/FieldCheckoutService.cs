namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// check accepts any bean, null included, and leaves it unchanged.
    /// </summary>
    public class FieldCheckoutService
    {
        /// <summary>
        /// 字段校验
        /// </summary>
        /// <param name="bean">校验的交易bean</param>
        public static void check(AbstractBussinessBean bean)
        {
            //不在这里做任何检测，具体的检测在每个交易的bean中
        }
    }
}
