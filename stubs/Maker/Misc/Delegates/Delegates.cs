// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Delegates
{
    /// <summary>
    /// Callback or event taking one value.
    /// </summary>
    public delegate void SingleParamDelegate<T>(T param);

    /// <summary>
    /// Callback or event taking two values.
    /// </summary>
    public delegate void TwoParamsDelegate<T1, T2>(T1 param1, T2 param2);

    /// <summary>
    /// Callback or event taking a text.
    /// </summary>
    public delegate void StringDelegate(string value);

    /// <summary>
    /// Factory returning a value.
    /// </summary>
    public delegate T ReturnDelegate<T>();

    /// <summary>
    /// Event carrying a text from a sender.
    /// </summary>
    public delegate void StringEventHandler(object sender, string e);
}
