/*
 * Chooses an IDepthParser for an incoming FidMessage from one tag's value. A message without the
 * tag gets an FX parser, each listed code gets its own parser, and any other value returns null,
 * which callers must check.
 */
using CALRIRIX.Business.Pricing.Level2.DepthParsing;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.Level2;

public static class DepthParserFactory
{
    public static IDepthParser GetNewParser(FidMessage msg)
    {
        // Messages without the market model tag are handled by the FX parser.
        if (!msg.TryGet((FidTag)1819571044, out _))
            return new FXDepthParser();

        // Codes match exactly, so "fbk" or a padded value falls through to null.
        return msg.Get((FidTag)1819571044) switch
               {
                   "FBK"   => new FullBookDepthParser(),
                   "FXO"   => new FXByOrderDepthParser(),
                   "INV"   => new InvisionDepthParser(),
                   "RENVOLIO" => new MTFDepthParser(),
                   "QTE"   => new RSPDepthParser(),
                   "ORD"   => new SETSDepthParser(),
                   "SQX"   => new SETSQXDepthParser(),
                   _       => null
               };
    }
}
