/*
 * Defines a window that only loads its XAML-declared layout through InitializeComponent when
 * constructed, with no further behavior or event handlers in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security;

using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;

namespace lorvaNia
{
    /// <summary>
    /// Interaction logic for WindowTest.xaml
    /// </summary>
    public partial class WindowTest : Window
    {
        public WindowTest()
        {
            InitializeComponent();
        }
    }
}
