/*
 * Gathers FontAwesome glyph strings as static fields and turns any of them into a FontImageSource
 * drawn in FontFamily, at the colour and size given. Callers pass a field to Get; for example,
 * FontAwesome.Get(FontAwesome.Check, Color.White) gives a white 20-unit icon. Whether the glyph
 * draws as an icon depends on the platform having a font under the FontFamily name.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    /// <summary>
    /// Icons of the FontAwesome font: each named field holds the glyph of one icon (menu, dashboard
    /// and button rows name these fields), and Get turns a glyph into an image source.
    /// </summary>
    public static class FontAwesome
    {
        /// <summary>Font family the glyphs are drawn with (a setting; a platform registers the font).</summary>
        public static string FontFamily { get; set; } = "FontAwesome";

        /// <summary>
        /// Builds a new FontImageSource on every call. FontFamily is read at call time, so changing
        /// it later affects only sources made afterwards. A null colour becomes black, and the size
        /// defaults to 20.
        /// </summary>
        public static ImageSource Get(string glyph, Color? cor = null, double tamanho = 20)
        {
            return new FontImageSource
            {
                Glyph = glyph,
                Color = cor ?? Color.Black,
                Size = tamanho,
                FontFamily = FontFamily
            };
        }

        /// <summary>
        /// Each glyph is one character in the Unicode Private Use Area, which has meaning only in
        /// the icon font. These are static readonly fields, not constants, so they cannot appear in
        /// switch cases or attribute arguments.
        /// </summary>
        public static readonly string AddressBook = "\uF2B9";
        public static readonly string AngleDown = "\uF107";
        public static readonly string AngleRight = "\uF105";
        public static readonly string ArrowLeft = "\uF060";
        public static readonly string ArrowRight = "\uF061";
        public static readonly string Ban = "\uF05E";
        public static readonly string Barcode = "\uF02A";
        public static readonly string Bars = "\uF0C9";
        public static readonly string Bell = "\uF0F3";
        public static readonly string Box = "\uF466";
        public static readonly string BoxHeart = "\uF49D";
        public static readonly string Boxes = "\uF468";
        public static readonly string Briefcase = "\uF0B1";
        public static readonly string Building = "\uF1AD";
        public static readonly string Bullseye = "\uF140";
        public static readonly string Calculator = "\uF1EC";
        public static readonly string Calendar = "\uF133";
        public static readonly string CalendarAlt = "\uF073";
        public static readonly string CalendarCheck = "\uF274";
        public static readonly string CalendarStar = "\uF736";
        public static readonly string Camera = "\uF030";
        public static readonly string CartArrowDown = "\uF218";
        public static readonly string CartPlus = "\uF217";
        public static readonly string CashRegister = "\uF788";
        public static readonly string ChartBar = "\uF080";
        public static readonly string ChartLine = "\uF201";
        public static readonly string ChartPie = "\uF200";
        public static readonly string Check = "\uF00C";
        public static readonly string CheckCircle = "\uF058";
        public static readonly string ChevronDown = "\uF078";
        public static readonly string ChevronLeft = "\uF053";
        public static readonly string ChevronRight = "\uF054";
        public static readonly string ChevronUp = "\uF077";
        public static readonly string Clipboard = "\uF328";
        public static readonly string ClipboardCheck = "\uF46C";
        public static readonly string ClipboardList = "\uF46D";
        public static readonly string Clock = "\uF017";
        public static readonly string Cloud = "\uF0C2";
        public static readonly string CloudDownloadAlt = "\uF381";
        public static readonly string CloudUploadAlt = "\uF382";
        public static readonly string Cog = "\uF013";
        public static readonly string Cogs = "\uF085";
        public static readonly string Columns = "\uF0DB";
        public static readonly string Comment = "\uF075";
        public static readonly string CommentDollar = "\uF651";
        public static readonly string CommentLines = "\uF4B0";
        public static readonly string Comments = "\uF086";
        public static readonly string Copy = "\uF0C5";
        public static readonly string CreditCard = "\uF09D";
        public static readonly string Database = "\uF1C0";
        public static readonly string DollarSign = "\uF155";
        public static readonly string Download = "\uF019";
        public static readonly string Edit = "\uF044";
        public static readonly string EllipsisH = "\uF141";
        public static readonly string EllipsisV = "\uF142";
        public static readonly string Envelope = "\uF0E0";
        public static readonly string ExclamationTriangle = "\uF071";
        public static readonly string Eye = "\uF06E";
        public static readonly string EyeSlash = "\uF070";
        public static readonly string FileAlt = "\uF15C";
        public static readonly string FileExcel = "\uF1C3";
        public static readonly string FileInvoice = "\uF570";
        public static readonly string FileInvoiceDollar = "\uF571";
        public static readonly string FilePdf = "\uF1C1";
        public static readonly string FileUser = "\uF65C";
        public static readonly string Filter = "\uF0B0";
        public static readonly string Folder = "\uF07B";
        public static readonly string FolderOpen = "\uF07C";
        public static readonly string Folders = "\uF660";
        public static readonly string Gift = "\uF06B";
        public static readonly string Globe = "\uF0AC";
        public static readonly string HandHoldingUsd = "\uF4C0";
        public static readonly string Handshake = "\uF2B5";
        public static readonly string Heart = "\uF004";
        public static readonly string Home = "\uF015";
        public static readonly string IdCard = "\uF2C2";
        public static readonly string Image = "\uF03E";
        public static readonly string Images = "\uF302";
        public static readonly string Industry = "\uF275";
        public static readonly string Info = "\uF129";
        public static readonly string InfoCircle = "\uF05A";
        public static readonly string Key = "\uF084";
        public static readonly string Link = "\uF0C1";
        public static readonly string List = "\uF03A";
        public static readonly string ListUl = "\uF0CA";
        public static readonly string Lock = "\uF023";
        public static readonly string Map = "\uF279";
        public static readonly string MapMarkerAlt = "\uF3C5";
        public static readonly string MapPin = "\uF276";
        public static readonly string Minus = "\uF068";
        public static readonly string Mobile = "\uF10B";
        public static readonly string MoneyBill = "\uF0D6";
        public static readonly string MoneyCheck = "\uF53C";
        public static readonly string MoneyCheckAlt = "\uF53D";
        public static readonly string Pen = "\uF304";
        public static readonly string Percent = "\uF295";
        public static readonly string Phone = "\uF095";
        public static readonly string Plus = "\uF067";
        public static readonly string PlusCircle = "\uF055";
        public static readonly string PowerOff = "\uF011";
        public static readonly string Print = "\uF02F";
        public static readonly string Qrcode = "\uF029";
        public static readonly string Receipt = "\uF543";
        public static readonly string Redo = "\uF01E";
        public static readonly string Save = "\uF0C7";
        public static readonly string Search = "\uF002";
        public static readonly string Server = "\uF233";
        public static readonly string Share = "\uF064";
        public static readonly string ShareAlt = "\uF1E0";
        public static readonly string ShoppingBag = "\uF290";
        public static readonly string ShoppingBasket = "\uF291";
        public static readonly string ShoppingCart = "\uF07A";
        public static readonly string SignOutAlt = "\uF2F5";
        public static readonly string Sitemap = "\uF0E8";
        public static readonly string Sms = "\uF7CD";
        public static readonly string SortDown = "\uF0DD";
        public static readonly string SortUp = "\uF0DE";
        public static readonly string Star = "\uF005";
        public static readonly string Store = "\uF54E";
        public static readonly string Sun = "\uF185";
        public static readonly string Sync = "\uF021";
        public static readonly string Tag = "\uF02B";
        public static readonly string Tags = "\uF02C";
        public static readonly string Tasks = "\uF0AE";
        public static readonly string Th = "\uF00A";
        public static readonly string ThLarge = "\uF009";
        /// <summary>
        /// Times holds the same glyph as X at the end of the list, so both names give the same
        /// icon. They are separate fields, so changing one does not change the other.
        /// </summary>
        public static readonly string Times = "\uF00D";
        public static readonly string TimesCircle = "\uF057";
        public static readonly string Trash = "\uF1F8";
        public static readonly string TrashAlt = "\uF2ED";
        public static readonly string Truck = "\uF0D1";
        public static readonly string TruckLoading = "\uF4DE";
        public static readonly string Undo = "\uF0E2";
        public static readonly string UndoAlt = "\uF2EA";
        public static readonly string Unlock = "\uF09C";
        public static readonly string Upload = "\uF093";
        public static readonly string User = "\uF007";
        public static readonly string UserFriends = "\uF500";
        public static readonly string UserTie = "\uF508";
        public static readonly string Users = "\uF0C0";
        public static readonly string Wallet = "\uF555";
        public static readonly string Wifi = "\uF1EB";
        public static readonly string X = "\uF00D";
    }
}
