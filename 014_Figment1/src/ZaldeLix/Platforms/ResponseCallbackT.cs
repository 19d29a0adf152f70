/*
 * Callback delegate that takes a response of any type plus an OriginErrorT, whose zero value means
 * success.
 */
namespace ZaldeLix.Platforms
{
    public delegate void ResponseCallbackT<ResponseType>(ResponseType response, OriginErrorT err);
}
