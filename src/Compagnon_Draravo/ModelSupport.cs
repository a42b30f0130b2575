/*
 * Holds six bindable values; the toolkit's source generator, which needs the class to be partial,
 * turns each underscored field into a public property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Compagnon_Draravo
{
    public partial class ModelSupport : ObservableObject
    {
        /// <summary>
        /// Strings start empty rather than null, so bindings show blank text until a value is
        /// assigned.
        /// </summary>
        [ObservableProperty]
        private string _phoneTechnique = "";
        [ObservableProperty]
        private string _phoneCommercial = "";
        [ObservableProperty]
        bool _checkApimail;

        [ObservableProperty]
        private string _version = "";
        [ObservableProperty]
        private string _umid = "";
        [ObservableProperty]
        private string _lib = "";
    }
}
