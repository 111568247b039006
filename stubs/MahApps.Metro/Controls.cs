// Substituto do MahApps.Metro (pacote não servido): só os controles que o Gemini (006) e seu XAML usam,
// em WPF puro. A janela põe os comandos no topo, e os flyouts e os diálogos numa camada sobre o conteúdo.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Janela com flyouts, comandos à direita e camada de diálogos
    /// </summary>
    public class MetroWindow : Window
    {
        /// <summary>
        /// Camada onde ficam o conteúdo, os flyouts e os diálogos abertos
        /// </summary>
        private readonly Grid _layer = new Grid();

        public FlyoutsControl Flyouts { get; set; }

        public WindowCommands RightWindowCommands { get; set; }

        /// <summary>
        /// Depois do XAML, o conteúdo passa para a camada, abaixo dos comandos
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            var content = Content as UIElement;
            var root = new DockPanel();

            Content = null;

            if(RightWindowCommands != null)
            {
                DockPanel.SetDock(RightWindowCommands, Dock.Top);
                RightWindowCommands.HorizontalAlignment = HorizontalAlignment.Right;
                root.Children.Add(RightWindowCommands);
            }

            if(content != null)
            {
                _layer.Children.Add(content);
            }

            if(Flyouts != null)
            {
                _layer.Children.Add(Flyouts);
            }

            root.Children.Add(_layer);
            Content = root;

            base.OnInitialized(e);
        }

        internal void AddDialog(UIElement dialog) => _layer.Children.Add(dialog);

        internal void RemoveDialog(UIElement dialog) => _layer.Children.Remove(dialog);
    }

    /// <summary>
    /// Painel lateral que abre sobre a janela
    /// </summary>
    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout), new PropertyMetadata(false, OnIsOpenChanged));

        /// <summary>
        /// Disparado depois que o painel fecha
        /// </summary>
        public event RoutedEventHandler ClosingFinished;

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Right;
            Width = 400;
            Padding = new Thickness(10);
            Background = Brushes.WhiteSmoke;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            var isOpen = (bool)e.NewValue;

            flyout.Visibility = isOpen ? Visibility.Visible : Visibility.Collapsed;

            if(!isOpen)
            {
                flyout.ClosingFinished?.Invoke(flyout, new RoutedEventArgs());
            }
        }
    }

    /// <summary>
    /// Contêiner dos flyouts da janela, sobrepostos
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl() => ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
    }

    /// <summary>
    /// Comandos da barra de título
    /// </summary>
    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>
    /// Chave liga/desliga
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
    }
}
