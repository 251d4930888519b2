/*
 * Mutable header and body text describing a strategy, as returned by GetStrategyInfo; neither
 * value is checked, and both can be changed after construction.
 */
namespace CALRIRIX.Business.Algos.StrategyService
{
    public class StrategyInfo
    {
        private string _content;
        private string _header;

        public StrategyInfo(string header, string content)
        {
            Header = header;
            Content = content;
        }

        public string Content
        {
            get => _content;
            set => _content = value;
        }

        public string Header
        {
            get => _header;
            set => _header = value;
        }
    }
}
