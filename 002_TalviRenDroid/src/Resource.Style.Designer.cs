#pragma warning disable 1591

namespace TalviRen.Droid {
    
    
    /// <summary>
    /// Flaga klasa zawierająca predefiniowane stałe zasobów dla TalviRen.Android.Resource
    ///
    ///  Ta klasa została wygenerowana automatycznie przez narzędzie Xamarin.Android.
    ///  Modyfikacje tego pliku nie będą miać przełożenia, a każde zmodyfikowane pliki zostaną nadpisane.
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
