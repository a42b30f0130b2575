using CommunityToolkit.Mvvm.ComponentModel;
using QRCoder;
using TalleNex.commun;

namespace compagnonMac
{
    public partial class ModelTransfert : ObservableObject
    {
        [ObservableProperty]
        private bool _listening;

        [ObservableProperty]
        private bool _waitScan;

        [ObservableProperty]
        private string _message = "";

        [ObservableProperty]
        private string _urlServeur = "";

        [ObservableProperty]
        private string _urlServeur2 = "";

        [ObservableProperty]
        private byte[] _imagebyte2;

        public const int portServeur = 8088;

        /// <summary>
        /// Adresse du serveur sur l'IP Ethernet ; un autre port quand le premier est pris.
        /// </summary>
        public void genereUrl(bool in_autrePort)
        {
            // The upper bound of Random.Next is excluded, so ports run from 49152 to 65534.
            int port = in_autrePort ? Random.Shared.Next(49152, 65535) : portServeur;
            UrlServeur = $"http://{CNetwork.myIP()}:{port}/";
        }

        public void genereQrcode()
        {
            // UrlServeur2 keeps the address the QR code actually encodes, even if UrlServeur
            // changes later.
            UrlServeur2 = UrlServeur;
            using QRCodeGenerator generateur = new QRCodeGenerator();
            using QRCodeData donnees = generateur.CreateQrCode(UrlServeur, QRCodeGenerator.ECCLevel.Q);
            // 10 pixels per QR module in the PNG.
            Imagebyte2 = new PngByteQRCode(donnees).GetGraphic(10);
        }
    }
}
