namespace CommonUtilities
{
    /// <summary>
    /// 创建用户登录令牌时的结果
    /// </summary>
    public class ConcurrencyTokeCreateResult
    {
        /// <summary>
        /// 创建令牌的结果状态码
        /// </summary>
        public ConcurrencyTokeCreateResultCode ResultCode { get; set; }

        /// <summary>
        /// 创建的令牌
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 新令牌超过了自动过期时间
        /// </summary>
        public int AutoDisconnectTimeout { get; set; }
    }
}
