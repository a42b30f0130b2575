#pragma warning disable

namespace __XamlGeneratedCode__
{
    [Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources/Styles.xaml")]
    [Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class __TypeA1CCB61DDC6821D4 : Microsoft.Maui.Controls.ResourceDictionary
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        public __TypeA1CCB61DDC6821D4()
        {
            // Loads the compiled markup of Styles.xaml into this dictionary; its styles and
            // resources can be looked up only after this call returns.
            this.InitializeComponent();
        }
    }
}
