// Part of stubs/Phone, the phone stand-in: what needs the app (003) itself. It points the app's outside addresses at
// this machine, registers the DependencyService implementations a platform project registers (IShare,
// IFileHelperService, ILocalFileProvider, ISave), and starts `new IxlaVo.App()` on the headless platform.
using System;
using System.IO;
using System.Threading.Tasks;
using DraroVio.Relatorio;
using IxlaVo.Classes;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using SkiaSharp;
using Xamarin.Forms;

namespace Phone
{
    public static class PhoneApp
    {
        /// Starts the app against the server at serverUrl, with dataDir as the phone's LocalApplicationData
        /// (a signed-in session there is kept in its Properties store) and filesDir as what camera/gallery/picker give.
        public static PhoneSession Start(string serverUrl, string dataDir, string filesDir = null, HeadlessOptions options = null)
        {
            var url = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
            OblaTra.Client.Config.UrlBaseApi = url;
            DraroVio.Utilities.UrlBaseStatusCliente = url;
            DraroVio.Utilities.UrlConsultaCep = url + "cep/";
            DraroVio.Utilities.UrlConsultaCnpj = url + "cnpj/";
            IxlaVo.Classes.LogoGerenciar.UrlLogoPadrao = url + "img/logo/logo-movel.jpg";
            BrinoDor.RegrasNegocio.Api.Azure.UrlApi = url;
            IxlaVo.Modulo.EstoquePopup.UrlApi = url;
            // A new app process: no sync left running by the one before (the tests start many in one process).
            OblaTra.Client.Mobile.Sync.IsSyncing = false;
            // Blob storage: the storage emulator (Azurite) at its standard address; e-mail: an SMTP server on this machine.
            IxlaVo.Classes.StorageConfig.ConnectionString = "UseDevelopmentStorage=true";
            // The company's storage account has the container "arquivo", its blobs publicly readable; a new emulator
            // gets it here (in the background: the tests point the storage elsewhere and make it themselves).
            CloudStorageAccount.Parse(IxlaVo.Classes.StorageConfig.ConnectionString).CreateCloudBlobClient().GetContainerReference("arquivo")
                .CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null).ContinueWith(t => t.Exception);
            IxlaVo.Classes.SmtpConfig.Host = "127.0.0.1";
            IxlaVo.Classes.SmtpConfig.Porta = 25;
            IxlaVo.Classes.SmtpConfig.Ssl = false;
            IxlaVo.Modulo.SvDrive.PastaDownload = Directory.CreateDirectory(Path.Combine(Path.GetFullPath(dataDir), "storage", "Download")).FullName;
            DependencyService.Register<IShare, PhoneShare>();
            DependencyService.Register<IFileHelperService, PhoneFiles>();
            DependencyService.Register<ILocalFileProvider, PhoneFiles>();
            DependencyService.Register<ISave, PhoneSave>();
            return PhoneSession.Start(() => new IxlaVo.App(), dataDir, filesDir, options);
        }
    }

    /// The share sheet: records what the app shares.
    sealed class PhoneShare : IShare
    {
        public Task Show(string title, string message, string filePath)
        {
            var d = PhoneDevice.Current;
            lock (d.Shares) d.Shares.Add($"{title} | {message} | {filePath}");
            d.Record($"share: {title} | {message} | {filePath}");
            return Task.CompletedTask;
        }
    }

    /// The phone's storage: files the app saves go to the device's storage folder; paths read as they are.
    class PhoneFiles : IFileHelperService, ILocalFileProvider
    {
        protected static string Place(string fileName) => Path.IsPathRooted(fileName) ? fileName : Path.Combine(PhoneDevice.Current.Storage, fileName);

        public MemoryStream GetFileStream(string filePath) => new MemoryStream(File.ReadAllBytes(Place(filePath)));

        /// The file the platform has at hand: the one the phone was given to pick.
        public Task<MemoryStream> GetFileStreamAsync()
        {
            var file = PhoneDevice.Current.FileAtHand;
            return Task.FromResult(file == null ? null : new MemoryStream(File.ReadAllBytes(file)));
        }

        public async Task<string> SaveFileToDisk(Stream stream, string fileName)
        {
            var path = Place(fileName);
            if (stream.CanSeek) stream.Position = 0;
            using (var file = File.Create(path)) await stream.CopyToAsync(file);
            PhoneDevice.Current.Record("saved: " + path);
            return path;
        }
    }

    /// Reports' file service: save (and open in a viewer, recorded), read back, delete, and a picture of the screen.
    sealed class PhoneSave : PhoneFiles, ISave
    {
        public string SaveAndView(string filename, string contentType, MemoryStream stream)
        {
            var path = Place(filename);
            File.WriteAllBytes(path, stream.ToArray());
            PhoneDevice.Current.Record($"view: {path} ({contentType})");
            return path;
        }

        public void Delete(string filename)
        {
            if (File.Exists(Place(filename))) File.Delete(Place(filename));
        }

        /// Nothing to do on this phone: SaveAndView and SaveFileToDisk write the file.
        public void SavePdf() { }

        /// The screen as a PNG: nothing is drawn here, so a blank screen of the phone's size.
        public Task<byte[]> CaptureAsync()
        {
            var size = Device.Info.PixelScreenSize;
            using (var bitmap = new SKBitmap((int)size.Width, (int)size.Height))
            {
                bitmap.Erase(SKColors.White);
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                    return Task.FromResult(data.ToArray());
            }
        }
    }
}
