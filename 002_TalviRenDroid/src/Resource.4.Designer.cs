#pragma warning disable 1591

namespace TalviRen.Droid {
    
    
    /// <summary>
    /// Flaga klasa zawieraj¹ca predefiniowane sta³e zasobów dla TalviRen.Android.Resource
    ///
    ///  Ta klasa zosta³a wygenerowana automatycznie przez narzêdzie Xamarin.Android.
    ///  Modyfikacje tego pliku nie bêd¹ miaæ prze³o¿enia, a ka¿de zmodyfikowane pliki zostan¹ nadpisane.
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
