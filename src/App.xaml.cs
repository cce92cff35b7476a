using System.Windows;

namespace SellaNex
{
    public partial class App : Application
    {
    }
}
