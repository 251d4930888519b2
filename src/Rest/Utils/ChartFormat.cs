namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// Defines different chart formats that are requested
    /// by other L2 apps
    /// </summary>
    public enum ChartFormat
    {
        /// <summary>
        /// standard PNG image formats (no anti-aliasing)
        /// </summary>
        IG_PNG = 0, 

        /// <summary>
        /// standard png 
        /// and vector (.svg) image formats (no anti-aliasing)
        /// </summary>
        IG_PNG_SVG, 

        /// <summary>
        /// PNG image with supplementary faster rendering HTML (beta) (no anti-aliasing)
        /// </summary>
        IG_PNG_HTML5_BETA, 

        /// <summary>
        /// PNG and vector (.svg) with supplementary faster
        /// rendering HTML (beta) (no anti-aliasing)
        /// </summary>
        IG_PNG_SVG_HTML5_BETA,
    }
}
