using System.Windows;
using MHFSCV;

namespace MHFCV
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
    }
}
