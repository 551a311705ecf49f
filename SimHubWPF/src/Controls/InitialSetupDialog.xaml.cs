/*
 * Setup dialog with only an OK button that fills its pressure, temperature, fuel and speed combo
 * boxes with every value of the matching unit enum, in the order Enum.GetValues returns them.
 * MainModel is held in a dependency property and is not read by this code.
 */
using System.Linq;
using System.Windows;
using GameReaderCommon;
using SimHub.Plugins.UI;

namespace SimHubWPF.Controls;

/// <summary>
/// Logique d'interaction pour InitialSetupDialog.xaml
/// </summary>
public partial class InitialSetupDialog : SHDialogContentBase
{
    public InitialSetupDialog()
    {
        this.InitializeComponent();
        this.ShowOk = true;

               // Cast turns the untyped Array from Enum.GetValues into typed enum values, so each
               // combo box item keeps its enum type.
               this.cbPressureUnit.ItemsSource  = System.Enum.GetValues(typeof(LocalPressureUnit)).Cast<LocalPressureUnit>();
        this.cbTemperatureUnit.ItemsSource= System.Enum.GetValues(typeof(LocalTemperatureUnit)).Cast<LocalTemperatureUnit>();
        this.cbFuelUnit.ItemsSource       = System.Enum.GetValues(typeof(LocalFuelUnit)).Cast<LocalFuelUnit>();
        this.cbSpeedUnit.ItemsSource  = System.Enum.GetValues(typeof(LocalSpeedUnit)).Cast<LocalSpeedUnit>();
    }

    public static readonly DependencyProperty MainModelProperty = DependencyProperty.Register(nameof(MainModel), typeof(MainModel), typeof(InitialSetupDialog));

    public MainModel MainModel
    {
        get => (MainModel)GetValue(MainModelProperty);
        set => SetValue(MainModelProperty, value);
    }
}
