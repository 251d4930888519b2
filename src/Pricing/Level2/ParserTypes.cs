using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2
{
    /// <summary>
    /// Depth styles. DepthStyleNone sits in the middle, so it is not the default value.
    /// </summary>
    public enum ParserTypes
    {
        // Banks that support request level 2
        FBK,
        FXO,
        DepthStyleNone,
        INV,
        RENVOLIO,
        QTE,
        ORD,  //Soon to be depricated
        SQX
    }

    public enum PriceDepthItemUpdateAction
    {
        Create,
        Update,
        Delete,
        /// <summary>
        /// Destroy is separate from Delete.
        /// </summary>
        Destroy
    };
}
