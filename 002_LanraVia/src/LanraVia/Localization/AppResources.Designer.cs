namespace LanraVia.Localization {
    using System.Reflection;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Von der StronglyTypedResourceBuilder-Klasse wird diese Klasse von einem Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ".ResX"-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LanraVia.Localization.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string __ApplicationTitle {
            get {
                return ResourceManager.GetString("__ApplicationTitle", resourceCulture);
            }
        }
        
        public static string AboutQvmPageTitle {
            get {
                return ResourceManager.GetString("AboutQvmPageTitle", resourceCulture);
            }
        }
        
        public static string ActivateAppPurchase {
            get {
                return ResourceManager.GetString("ActivateAppPurchase", resourceCulture);
            }
        }
        
        public static string ActivateAppTitle {
            get {
                return ResourceManager.GetString("ActivateAppTitle", resourceCulture);
            }
        }
        
        public static string ActivatePageMessage {
            get {
                return ResourceManager.GetString("ActivatePageMessage", resourceCulture);
            }
        }
        
        public static string ActivatePageNoSuccess {
            get {
                return ResourceManager.GetString("ActivatePageNoSuccess", resourceCulture);
            }
        }
        
        public static string ActivatePageSuccess {
            get {
                return ResourceManager.GetString("ActivatePageSuccess", resourceCulture);
            }
        }
        
        public static string ActivateStatusDemo {
            get {
                return ResourceManager.GetString("ActivateStatusDemo", resourceCulture);
            }
        }
        
        public static string ActivateStatusOk {
            get {
                return ResourceManager.GetString("ActivateStatusOk", resourceCulture);
            }
        }
        
        public static string AddNewRwpEnd {
            get {
                return ResourceManager.GetString("AddNewRwpEnd", resourceCulture);
            }
        }
        
        public static string AddNewRwpFirst {
            get {
                return ResourceManager.GetString("AddNewRwpFirst", resourceCulture);
            }
        }
        
        public static string AddToRoute {
            get {
                return ResourceManager.GetString("AddToRoute", resourceCulture);
            }
        }
        
        public static string AllowLocationQuestion {
            get {
                return ResourceManager.GetString("AllowLocationQuestion", resourceCulture);
            }
        }
        
        public static string AllowLocationQuestion0 {
            get {
                return ResourceManager.GetString("AllowLocationQuestion0", resourceCulture);
            }
        }
        
        public static string AllowLocationQuestionHeader {
            get {
                return ResourceManager.GetString("AllowLocationQuestionHeader", resourceCulture);
            }
        }
        
        public static string AllowPrivacy {
            get {
                return ResourceManager.GetString("AllowPrivacy", resourceCulture);
            }
        }
        
        public static string AppBarButtonText {
            get {
                return ResourceManager.GetString("AppBarButtonText", resourceCulture);
            }
        }
        
        public static string AppBarCancelText {
            get {
                return ResourceManager.GetString("AppBarCancelText", resourceCulture);
            }
        }
        
        public static string AppBarCopy {
            get {
                return ResourceManager.GetString("AppBarCopy", resourceCulture);
            }
        }
        
        public static string AppBarCopyFromCloudButtonText {
            get {
                return ResourceManager.GetString("AppBarCopyFromCloudButtonText", resourceCulture);
            }
        }
        
        public static string AppBarCopyToCloudButtonText {
            get {
                return ResourceManager.GetString("AppBarCopyToCloudButtonText", resourceCulture);
            }
        }
        
        public static string AppBarCut {
            get {
                return ResourceManager.GetString("AppBarCut", resourceCulture);
            }
        }
        
        public static string AppBarDeleteButtonText {
            get {
                return ResourceManager.GetString("AppBarDeleteButtonText", resourceCulture);
            }
        }
        
        public static string AppBarGpsActivate {
            get {
                return ResourceManager.GetString("AppBarGpsActivate", resourceCulture);
            }
        }
        
        public static string AppBarGpsDeactivate {
            get {
                return ResourceManager.GetString("AppBarGpsDeactivate", resourceCulture);
            }
        }
        
        public static string AppBarLocationButtonText {
            get {
                return ResourceManager.GetString("AppBarLocationButtonText", resourceCulture);
            }
        }
        
        public static string AppBarMenuItemText {
            get {
                return ResourceManager.GetString("AppBarMenuItemText", resourceCulture);
            }
        }
        
        public static string AppBarNewText {
            get {
                return ResourceManager.GetString("AppBarNewText", resourceCulture);
            }
        }
        
        public static string AppBarPaste {
            get {
                return ResourceManager.GetString("AppBarPaste", resourceCulture);
            }
        }
        
        public static string AppBarReportActivate {
            get {
                return ResourceManager.GetString("AppBarReportActivate", resourceCulture);
            }
        }
        
        public static string AppBarReportDeactivate {
            get {
                return ResourceManager.GetString("AppBarReportDeactivate", resourceCulture);
            }
        }
        
        public static string AppBarSavePosText {
            get {
                return ResourceManager.GetString("AppBarSavePosText", resourceCulture);
            }
        }
        
        public static string AppBarSaveText {
            get {
                return ResourceManager.GetString("AppBarSaveText", resourceCulture);
            }
        }
        
        public static string AppBarSelect {
            get {
                return ResourceManager.GetString("AppBarSelect", resourceCulture);
            }
        }
        
        public static string AppBarShowInMap {
            get {
                return ResourceManager.GetString("AppBarShowInMap", resourceCulture);
            }
        }
        
        public static string AppBarToggleLandmarksButtonText {
            get {
                return ResourceManager.GetString("AppBarToggleLandmarksButtonText", resourceCulture);
            }
        }
        
        public static string AppBarToggleLandmarksMenuItemText {
            get {
                return ResourceManager.GetString("AppBarToggleLandmarksMenuItemText", resourceCulture);
            }
        }
        
        public static string AppBarToggleLocationMenuItemText {
            get {
                return ResourceManager.GetString("AppBarToggleLocationMenuItemText", resourceCulture);
            }
        }
        
        public static string AppBarTracklogActivate {
            get {
                return ResourceManager.GetString("AppBarTracklogActivate", resourceCulture);
            }
        }
        
        public static string AppBarTracklogDeactivate {
            get {
                return ResourceManager.GetString("AppBarTracklogDeactivate", resourceCulture);
            }
        }
        
        public static string AppBarZoomInButtonText {
            get {
                return ResourceManager.GetString("AppBarZoomInButtonText", resourceCulture);
            }
        }
        
        public static string AppBarZoomOutButtonText {
            get {
                return ResourceManager.GetString("AppBarZoomOutButtonText", resourceCulture);
            }
        }
        
        public static string CacheFillAroundMarks {
            get {
                return ResourceManager.GetString("CacheFillAroundMarks", resourceCulture);
            }
        }
        
        public static string CacheFillLimit {
            get {
                return ResourceManager.GetString("CacheFillLimit", resourceCulture);
            }
        }
        
        public static string CacheTilesToLoad {
            get {
                return ResourceManager.GetString("CacheTilesToLoad", resourceCulture);
            }
        }
        
        public static string CenterOnNewLocation {
            get {
                return ResourceManager.GetString("CenterOnNewLocation", resourceCulture);
            }
        }
        
        public static string CloseButton {
            get {
                return ResourceManager.GetString("CloseButton", resourceCulture);
            }
        }
        
        public static string CloudConnected {
            get {
                return ResourceManager.GetString("CloudConnected", resourceCulture);
            }
        }
        
        public static string CloudConnectOD {
            get {
                return ResourceManager.GetString("CloudConnectOD", resourceCulture);
            }
        }
        
        public static string CloudCreate {
            get {
                return ResourceManager.GetString("CloudCreate", resourceCulture);
            }
        }
        
        public static string CloudHello {
            get {
                return ResourceManager.GetString("CloudHello", resourceCulture);
            }
        }
        
        public static string CloudLocating {
            get {
                return ResourceManager.GetString("CloudLocating", resourceCulture);
            }
        }
        
        public static string CloudLogin {
            get {
                return ResourceManager.GetString("CloudLogin", resourceCulture);
            }
        }
        
        public static string CloudUploaded {
            get {
                return ResourceManager.GetString("CloudUploaded", resourceCulture);
            }
        }
        
        public static string CloudUploading {
            get {
                return ResourceManager.GetString("CloudUploading", resourceCulture);
            }
        }
        
        public static string ColorPickerTitle {
            get {
                return ResourceManager.GetString("ColorPickerTitle", resourceCulture);
            }
        }
        
        public static string CompassCalibrate {
            get {
                return ResourceManager.GetString("CompassCalibrate", resourceCulture);
            }
        }
        
        public static string CompassMagnetic {
            get {
                return ResourceManager.GetString("CompassMagnetic", resourceCulture);
            }
        }
        
        public static string CompassMap {
            get {
                return ResourceManager.GetString("CompassMap", resourceCulture);
            }
        }
        
        public static string CompassMode {
            get {
                return ResourceManager.GetString("CompassMode", resourceCulture);
            }
        }
        
        public static string CoordinatesEast {
            get {
                return ResourceManager.GetString("CoordinatesEast", resourceCulture);
            }
        }
        
        public static string CoordinatesNorth {
            get {
                return ResourceManager.GetString("CoordinatesNorth", resourceCulture);
            }
        }
        
        public static string CoordinatesSouth {
            get {
                return ResourceManager.GetString("CoordinatesSouth", resourceCulture);
            }
        }
        
        public static string CoordinatesWest {
            get {
                return ResourceManager.GetString("CoordinatesWest", resourceCulture);
            }
        }
        
        public static string CopyPasteCopied {
            get {
                return ResourceManager.GetString("CopyPasteCopied", resourceCulture);
            }
        }
        
        public static string CopyPasteNothing {
            get {
                return ResourceManager.GetString("CopyPasteNothing", resourceCulture);
            }
        }
        
        public static string CopyPasteOnlyTable {
            get {
                return ResourceManager.GetString("CopyPasteOnlyTable", resourceCulture);
            }
        }
        
        public static string CopyPastePasted {
            get {
                return ResourceManager.GetString("CopyPastePasted", resourceCulture);
            }
        }
        
        public static string CopyPasteSameTable {
            get {
                return ResourceManager.GetString("CopyPasteSameTable", resourceCulture);
            }
        }
        
        public static string DatabaseAdd {
            get {
                return ResourceManager.GetString("DatabaseAdd", resourceCulture);
            }
        }
        
        public static string DatabaseDelete {
            get {
                return ResourceManager.GetString("DatabaseDelete", resourceCulture);
            }
        }
        
        public static string DatabaseDeleteMessage {
            get {
                return ResourceManager.GetString("DatabaseDeleteMessage", resourceCulture);
            }
        }
        
        public static string DatabasesText {
            get {
                return ResourceManager.GetString("DatabasesText", resourceCulture);
            }
        }
        
        public static string DatabaseText {
            get {
                return ResourceManager.GetString("DatabaseText", resourceCulture);
            }
        }
        
        public static string DbActivate {
            get {
                return ResourceManager.GetString("DbActivate", resourceCulture);
            }
        }
        
        public static string DbActive {
            get {
                return ResourceManager.GetString("DbActive", resourceCulture);
            }
        }
        
        public static string DbMyData {
            get {
                return ResourceManager.GetString("DbMyData", resourceCulture);
            }
        }
        
        public static string DbNew {
            get {
                return ResourceManager.GetString("DbNew", resourceCulture);
            }
        }
        
        public static string DbSharedLocations {
            get {
                return ResourceManager.GetString("DbSharedLocations", resourceCulture);
            }
        }
        
        public static string DeactivateApp {
            get {
                return ResourceManager.GetString("DeactivateApp", resourceCulture);
            }
        }
        
        public static string DemoMessage {
            get {
                return ResourceManager.GetString("DemoMessage", resourceCulture);
            }
        }
        
        public static string DemoPurchasedThx {
            get {
                return ResourceManager.GetString("DemoPurchasedThx", resourceCulture);
            }
        }
        
        public static string DemoTexts {
            get {
                return ResourceManager.GetString("DemoTexts", resourceCulture);
            }
        }
        
        public static string DialogCancel {
            get {
                return ResourceManager.GetString("DialogCancel", resourceCulture);
            }
        }
        
        public static string DialogNo {
            get {
                return ResourceManager.GetString("DialogNo", resourceCulture);
            }
        }
        
        public static string DialogOk {
            get {
                return ResourceManager.GetString("DialogOk", resourceCulture);
            }
        }
        
        public static string DialogYes {
            get {
                return ResourceManager.GetString("DialogYes", resourceCulture);
            }
        }
        
        public static string EmailBody {
            get {
                return ResourceManager.GetString("EmailBody", resourceCulture);
            }
        }
        
        public static string EmailSubject {
            get {
                return ResourceManager.GetString("EmailSubject", resourceCulture);
            }
        }
        
        public static string EmailSubject2 {
            get {
                return ResourceManager.GetString("EmailSubject2", resourceCulture);
            }
        }
        
        public static string FindAddressHint {
            get {
                return ResourceManager.GetString("FindAddressHint", resourceCulture);
            }
        }
        
        public static string FindAddressHint1 {
            get {
                return ResourceManager.GetString("FindAddressHint1", resourceCulture);
            }
        }
        
        public static string FindAll {
            get {
                return ResourceManager.GetString("FindAll", resourceCulture);
            }
        }
        
        public static string FindAreaCursor {
            get {
                return ResourceManager.GetString("FindAreaCursor", resourceCulture);
            }
        }
        
        public static string FindAreaLocation {
            get {
                return ResourceManager.GetString("FindAreaLocation", resourceCulture);
            }
        }
        
        public static string FindAreaWorld {
            get {
                return ResourceManager.GetString("FindAreaWorld", resourceCulture);
            }
        }
        
        public static string FindDbHint {
            get {
                return ResourceManager.GetString("FindDbHint", resourceCulture);
            }
        }
        
        public static string FindHits {
            get {
                return ResourceManager.GetString("FindHits", resourceCulture);
            }
        }
        
        public static string FindInArea {
            get {
                return ResourceManager.GetString("FindInArea", resourceCulture);
            }
        }
        
        public static string FindInDb {
            get {
                return ResourceManager.GetString("FindInDb", resourceCulture);
            }
        }
        
        public static string FindOptions {
            get {
                return ResourceManager.GetString("FindOptions", resourceCulture);
            }
        }
        
        public static string FindPoiHint {
            get {
                return ResourceManager.GetString("FindPoiHint", resourceCulture);
            }
        }
        
        public static string FindResults {
            get {
                return ResourceManager.GetString("FindResults", resourceCulture);
            }
        }
        
        public static string FindSpecFilter {
            get {
                return ResourceManager.GetString("FindSpecFilter", resourceCulture);
            }
        }
        
        public static string FindTooMuch {
            get {
                return ResourceManager.GetString("FindTooMuch", resourceCulture);
            }
        }
        
        public static string FindTours {
            get {
                return ResourceManager.GetString("FindTours", resourceCulture);
            }
        }
        
        public static string HelpPageTitle {
            get {
                return ResourceManager.GetString("HelpPageTitle", resourceCulture);
            }
        }
        
        public static string HelpTextDatabase {
            get {
                return ResourceManager.GetString("HelpTextDatabase", resourceCulture);
            }
        }
        
        public static string HideAll {
            get {
                return ResourceManager.GetString("HideAll", resourceCulture);
            }
        }
        
        public static string HideWP {
            get {
                return ResourceManager.GetString("HideWP", resourceCulture);
            }
        }
        
        public static string InsertRwp {
            get {
                return ResourceManager.GetString("InsertRwp", resourceCulture);
            }
        }
        
        public static string InsertRwpVia {
            get {
                return ResourceManager.GetString("InsertRwpVia", resourceCulture);
            }
        }
        
        public static string LivePageTitle {
            get {
                return ResourceManager.GetString("LivePageTitle", resourceCulture);
            }
        }
        
        public static string MainPageTitle {
            get {
                return ResourceManager.GetString("MainPageTitle", resourceCulture);
            }
        }
        
        public static string MainSettingsPageTitle {
            get {
                return ResourceManager.GetString("MainSettingsPageTitle", resourceCulture);
            }
        }
        
        public static string MapCartographicModeAerial {
            get {
                return ResourceManager.GetString("MapCartographicModeAerial", resourceCulture);
            }
        }
        
        public static string MapCartographicModeHybrid {
            get {
                return ResourceManager.GetString("MapCartographicModeHybrid", resourceCulture);
            }
        }
        
        public static string MapCartographicModeRoad {
            get {
                return ResourceManager.GetString("MapCartographicModeRoad", resourceCulture);
            }
        }
        
        public static string MapCartographicModeTerrain {
            get {
                return ResourceManager.GetString("MapCartographicModeTerrain", resourceCulture);
            }
        }
        
        public static string MapChooserPageTitle {
            get {
                return ResourceManager.GetString("MapChooserPageTitle", resourceCulture);
            }
        }
        
        public static string MapDisplayLandmarks {
            get {
                return ResourceManager.GetString("MapDisplayLandmarks", resourceCulture);
            }
        }
        
        public static string MapDisplayPedestrian {
            get {
                return ResourceManager.GetString("MapDisplayPedestrian", resourceCulture);
            }
        }
        
        public static string MapDisplayTraffic {
            get {
                return ResourceManager.GetString("MapDisplayTraffic", resourceCulture);
            }
        }
        
        public static string MapHideMaps {
            get {
                return ResourceManager.GetString("MapHideMaps", resourceCulture);
            }
        }
        
        public static string MapHideRoutes {
            get {
                return ResourceManager.GetString("MapHideRoutes", resourceCulture);
            }
        }
        
        public static string MapHideTracks {
            get {
                return ResourceManager.GetString("MapHideTracks", resourceCulture);
            }
        }
        
        public static string MapHideWPs {
            get {
                return ResourceManager.GetString("MapHideWPs", resourceCulture);
            }
        }
        
        public static string MapPageTitle {
            get {
                return ResourceManager.GetString("MapPageTitle", resourceCulture);
            }
        }
        
        public static string MapScaleHint {
            get {
                return ResourceManager.GetString("MapScaleHint", resourceCulture);
            }
        }
        
        public static string MapSettingAnimation {
            get {
                return ResourceManager.GetString("MapSettingAnimation", resourceCulture);
            }
        }
        
        public static string MapSettingColormodeDark {
            get {
                return ResourceManager.GetString("MapSettingColormodeDark", resourceCulture);
            }
        }
        
        public static string MapSettingHeadingUp {
            get {
                return ResourceManager.GetString("MapSettingHeadingUp", resourceCulture);
            }
        }
        
        public static string MapSettingPitch60 {
            get {
                return ResourceManager.GetString("MapSettingPitch60", resourceCulture);
            }
        }
        
        public static string MapSettingsCursorAddress {
            get {
                return ResourceManager.GetString("MapSettingsCursorAddress", resourceCulture);
            }
        }
        
        public static string MapSettingsPageTitle {
            get {
                return ResourceManager.GetString("MapSettingsPageTitle", resourceCulture);
            }
        }
        
        public static string MarkScaleHint {
            get {
                return ResourceManager.GetString("MarkScaleHint", resourceCulture);
            }
        }
        
        public static string MarksPageTitle {
            get {
                return ResourceManager.GetString("MarksPageTitle", resourceCulture);
            }
        }
        
        public static string MarksSetAsDefault {
            get {
                return ResourceManager.GetString("MarksSetAsDefault", resourceCulture);
            }
        }
        
        public static string MarksShowname {
            get {
                return ResourceManager.GetString("MarksShowname", resourceCulture);
            }
        }
        
        public static string MenuShowAllMap {
            get {
                return ResourceManager.GetString("MenuShowAllMap", resourceCulture);
            }
        }
        
        public static string MessageClearActivelog {
            get {
                return ResourceManager.GetString("MessageClearActivelog", resourceCulture);
            }
        }
        
        public static string MessageClearDatabase {
            get {
                return ResourceManager.GetString("MessageClearDatabase", resourceCulture);
            }
        }
        
        public static string MessageCloseQvm {
            get {
                return ResourceManager.GetString("MessageCloseQvm", resourceCulture);
            }
        }
        
        public static string MessageCutItems {
            get {
                return ResourceManager.GetString("MessageCutItems", resourceCulture);
            }
        }
        
        public static string MessageDatabaseName {
            get {
                return ResourceManager.GetString("MessageDatabaseName", resourceCulture);
            }
        }
        
        public static string MessageDeleteDatabase {
            get {
                return ResourceManager.GetString("MessageDeleteDatabase", resourceCulture);
            }
        }
        
        public static string MessageDeleteItems {
            get {
                return ResourceManager.GetString("MessageDeleteItems", resourceCulture);
            }
        }
        
        public static string MessageDownloadFull {
            get {
                return ResourceManager.GetString("MessageDownloadFull", resourceCulture);
            }
        }
        
        public static string MessageExistsOverwrite {
            get {
                return ResourceManager.GetString("MessageExistsOverwrite", resourceCulture);
            }
        }
        
        public static string MessageFileExists {
            get {
                return ResourceManager.GetString("MessageFileExists", resourceCulture);
            }
        }
        
        public static string MessageMaxDatabases {
            get {
                return ResourceManager.GetString("MessageMaxDatabases", resourceCulture);
            }
        }
        
        public static string MessageNewCursorroute {
            get {
                return ResourceManager.GetString("MessageNewCursorroute", resourceCulture);
            }
        }
        
        public static string MessageNewDatabase {
            get {
                return ResourceManager.GetString("MessageNewDatabase", resourceCulture);
            }
        }
        
        public static string MessageRemoveRwp {
            get {
                return ResourceManager.GetString("MessageRemoveRwp", resourceCulture);
            }
        }
        
        public static string MessagesActivate {
            get {
                return ResourceManager.GetString("MessagesActivate", resourceCulture);
            }
        }
        
        public static string MessageSaveActivelog {
            get {
                return ResourceManager.GetString("MessageSaveActivelog", resourceCulture);
            }
        }
        
        public static string MessageSetCursor {
            get {
                return ResourceManager.GetString("MessageSetCursor", resourceCulture);
            }
        }
        
        public static string MessageSetCursor1 {
            get {
                return ResourceManager.GetString("MessageSetCursor1", resourceCulture);
            }
        }
        
        public static string MessageTestExpired {
            get {
                return ResourceManager.GetString("MessageTestExpired", resourceCulture);
            }
        }
        
        public static string MessNoPointsNav {
            get {
                return ResourceManager.GetString("MessNoPointsNav", resourceCulture);
            }
        }
        
        public static string MessNoPointsShow {
            get {
                return ResourceManager.GetString("MessNoPointsShow", resourceCulture);
            }
        }
        
        public static string MoveNewRWP {
            get {
                return ResourceManager.GetString("MoveNewRWP", resourceCulture);
            }
        }
        
        public static string MoveToCursor {
            get {
                return ResourceManager.GetString("MoveToCursor", resourceCulture);
            }
        }
        
        public static string NaviBackAlready {
            get {
                return ResourceManager.GetString("NaviBackAlready", resourceCulture);
            }
        }
        
        public static string NaviBackStillAtStart {
            get {
                return ResourceManager.GetString("NaviBackStillAtStart", resourceCulture);
            }
        }
        
        public static string NaviCalculating {
            get {
                return ResourceManager.GetString("NaviCalculating", resourceCulture);
            }
        }
        
        public static string NaviDistance {
            get {
                return ResourceManager.GetString("NaviDistance", resourceCulture);
            }
        }
        
        public static string NaviGoBack {
            get {
                return ResourceManager.GetString("NaviGoBack", resourceCulture);
            }
        }
        
        public static string NaviList {
            get {
                return ResourceManager.GetString("NaviList", resourceCulture);
            }
        }
        
        public static string NaviMessBasic {
            get {
                return ResourceManager.GetString("NaviMessBasic", resourceCulture);
            }
        }
        
        public static string NaviMessRecalc {
            get {
                return ResourceManager.GetString("NaviMessRecalc", resourceCulture);
            }
        }
        
        public static string NaviMessRouteLost {
            get {
                return ResourceManager.GetString("NaviMessRouteLost", resourceCulture);
            }
        }
        
        public static string NaviMessRouteNeedRecalc {
            get {
                return ResourceManager.GetString("NaviMessRouteNeedRecalc", resourceCulture);
            }
        }
        
        public static string NaviMessSkip {
            get {
                return ResourceManager.GetString("NaviMessSkip", resourceCulture);
            }
        }
        
        public static string NaviMessWrongDirection {
            get {
                return ResourceManager.GetString("NaviMessWrongDirection", resourceCulture);
            }
        }
        
        public static string NaviOptions {
            get {
                return ResourceManager.GetString("NaviOptions", resourceCulture);
            }
        }
        
        public static string NaviPageTitle {
            get {
                return ResourceManager.GetString("NaviPageTitle", resourceCulture);
            }
        }
        
        public static string NaviRecalc {
            get {
                return ResourceManager.GetString("NaviRecalc", resourceCulture);
            }
        }
        
        public static string NaviRouteBack {
            get {
                return ResourceManager.GetString("NaviRouteBack", resourceCulture);
            }
        }
        
        public static string NaviSkipRwp {
            get {
                return ResourceManager.GetString("NaviSkipRwp", resourceCulture);
            }
        }
        
        public static string NaviStop {
            get {
                return ResourceManager.GetString("NaviStop", resourceCulture);
            }
        }
        
        public static string NaviTextDest {
            get {
                return ResourceManager.GetString("NaviTextDest", resourceCulture);
            }
        }
        
        public static string NaviTextDests {
            get {
                return ResourceManager.GetString("NaviTextDests", resourceCulture);
            }
        }
        
        public static string NaviTextNext {
            get {
                return ResourceManager.GetString("NaviTextNext", resourceCulture);
            }
        }
        
        public static string NaviTextRoute {
            get {
                return ResourceManager.GetString("NaviTextRoute", resourceCulture);
            }
        }
        
        public static string NaviTextStopover {
            get {
                return ResourceManager.GetString("NaviTextStopover", resourceCulture);
            }
        }
        
        public static string NaviTrackBack {
            get {
                return ResourceManager.GetString("NaviTrackBack", resourceCulture);
            }
        }
        
        public static string ParameterAlt {
            get {
                return ResourceManager.GetString("ParameterAlt", resourceCulture);
            }
        }
        
        public static string ParameterCacheOnly {
            get {
                return ResourceManager.GetString("ParameterCacheOnly", resourceCulture);
            }
        }
        
        public static string ParameterCacheServer {
            get {
                return ResourceManager.GetString("ParameterCacheServer", resourceCulture);
            }
        }
        
        public static string ParameterColor {
            get {
                return ResourceManager.GetString("ParameterColor", resourceCulture);
            }
        }
        
        public static string ParameterColorBackground {
            get {
                return ResourceManager.GetString("ParameterColorBackground", resourceCulture);
            }
        }
        
        public static string ParameterCourse {
            get {
                return ResourceManager.GetString("ParameterCourse", resourceCulture);
            }
        }
        
        public static string ParameterDate {
            get {
                return ResourceManager.GetString("ParameterDate", resourceCulture);
            }
        }
        
        public static string ParameterLat {
            get {
                return ResourceManager.GetString("ParameterLat", resourceCulture);
            }
        }
        
        public static string ParameterLineWidth {
            get {
                return ResourceManager.GetString("ParameterLineWidth", resourceCulture);
            }
        }
        
        public static string ParameterLon {
            get {
                return ResourceManager.GetString("ParameterLon", resourceCulture);
            }
        }
        
        public static string ParameterMapAutorefresh {
            get {
                return ResourceManager.GetString("ParameterMapAutorefresh", resourceCulture);
            }
        }
        
        public static string ParameterServerOnly {
            get {
                return ResourceManager.GetString("ParameterServerOnly", resourceCulture);
            }
        }
        
        public static string ParameterSpeed {
            get {
                return ResourceManager.GetString("ParameterSpeed", resourceCulture);
            }
        }
        
        public static string ParameterSymbolSize {
            get {
                return ResourceManager.GetString("ParameterSymbolSize", resourceCulture);
            }
        }
        
        public static string ParameterTime {
            get {
                return ResourceManager.GetString("ParameterTime", resourceCulture);
            }
        }
        
        public static string ParameterVisibleInMap {
            get {
                return ResourceManager.GetString("ParameterVisibleInMap", resourceCulture);
            }
        }
        
        public static string ParamTileWifi {
            get {
                return ResourceManager.GetString("ParamTileWifi", resourceCulture);
            }
        }
        
        public static string QmzKeyNoMatch {
            get {
                return ResourceManager.GetString("QmzKeyNoMatch", resourceCulture);
            }
        }
        
        public static string QvKeyMapexport {
            get {
                return ResourceManager.GetString("QvKeyMapexport", resourceCulture);
            }
        }
        
        public static string QvKeyMapexportHint {
            get {
                return ResourceManager.GetString("QvKeyMapexportHint", resourceCulture);
            }
        }
        
        public static string RecordsDeleted {
            get {
                return ResourceManager.GetString("RecordsDeleted", resourceCulture);
            }
        }
        
        public static string RecordsSelected {
            get {
                return ResourceManager.GetString("RecordsSelected", resourceCulture);
            }
        }
        
        public static string RenameText {
            get {
                return ResourceManager.GetString("RenameText", resourceCulture);
            }
        }
        
        public static string ResourceFlowDirection {
            get {
                return ResourceManager.GetString("ResourceFlowDirection", resourceCulture);
            }
        }
        
        public static string ResourceLanguage {
            get {
                return ResourceManager.GetString("ResourceLanguage", resourceCulture);
            }
        }
        
        public static string RouteCollapse {
            get {
                return ResourceManager.GetString("RouteCollapse", resourceCulture);
            }
        }
        
        public static string RouteOption {
            get {
                return ResourceManager.GetString("RouteOption", resourceCulture);
            }
        }
        
        public static string RouteRecalc {
            get {
                return ResourceManager.GetString("RouteRecalc", resourceCulture);
            }
        }
        
        public static string RouteRevert {
            get {
                return ResourceManager.GetString("RouteRevert", resourceCulture);
            }
        }
        
        public static string RwpDown {
            get {
                return ResourceManager.GetString("RwpDown", resourceCulture);
            }
        }
        
        public static string RwpUp {
            get {
                return ResourceManager.GetString("RwpUp", resourceCulture);
            }
        }
        
        public static string SaveAndExit {
            get {
                return ResourceManager.GetString("SaveAndExit", resourceCulture);
            }
        }
        
        public static string SaveRouteQuestion {
            get {
                return ResourceManager.GetString("SaveRouteQuestion", resourceCulture);
            }
        }
        
        public static string SaveRouteWp {
            get {
                return ResourceManager.GetString("SaveRouteWp", resourceCulture);
            }
        }
        
        public static string SaveRouteWpAsk {
            get {
                return ResourceManager.GetString("SaveRouteWpAsk", resourceCulture);
            }
        }
        
        public static string SaveTracklog {
            get {
                return ResourceManager.GetString("SaveTracklog", resourceCulture);
            }
        }
        
        public static string SaveWpCursor {
            get {
                return ResourceManager.GetString("SaveWpCursor", resourceCulture);
            }
        }
        
        public static string SaveWpGetAddress {
            get {
                return ResourceManager.GetString("SaveWpGetAddress", resourceCulture);
            }
        }
        
        public static string SaveWpPageTitle {
            get {
                return ResourceManager.GetString("SaveWpPageTitle", resourceCulture);
            }
        }
        
        public static string SaveWpPosition {
            get {
                return ResourceManager.GetString("SaveWpPosition", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectCoordinateSystems {
            get {
                return ResourceManager.GetString("SelectCoordinateSystems", resourceCulture);
            }
        }
        
        public static string SelectDatabase {
            get {
                return ResourceManager.GetString("SelectDatabase", resourceCulture);
            }
        }
        
        public static string SettingsAllowGpsBackground {
            get {
                return ResourceManager.GetString("SettingsAllowGpsBackground", resourceCulture);
            }
        }
        
        public static string SettingsAutoCenter {
            get {
                return ResourceManager.GetString("SettingsAutoCenter", resourceCulture);
            }
        }
        
        public static string SettingsNaviAutoRecalc {
            get {
                return ResourceManager.GetString("SettingsNaviAutoRecalc", resourceCulture);
            }
        }
        
        public static string SettingsNaviVoice {
            get {
                return ResourceManager.GetString("SettingsNaviVoice", resourceCulture);
            }
        }
        
        public static string SettingsNaviVoiceFeale {
            get {
                return ResourceManager.GetString("SettingsNaviVoiceFeale", resourceCulture);
            }
        }
        
        public static string SettingsNaviVoiceMale {
            get {
                return ResourceManager.GetString("SettingsNaviVoiceMale", resourceCulture);
            }
        }
        
        public static string SettingsNoPowerSave {
            get {
                return ResourceManager.GetString("SettingsNoPowerSave", resourceCulture);
            }
        }
        
        public static string SettingsUpdateAutoCheck {
            get {
                return ResourceManager.GetString("SettingsUpdateAutoCheck", resourceCulture);
            }
        }
        
        public static string SettingUnits {
            get {
                return ResourceManager.GetString("SettingUnits", resourceCulture);
            }
        }
        
        public static string ShareClear {
            get {
                return ResourceManager.GetString("ShareClear", resourceCulture);
            }
        }
        
        public static string SharedFollow {
            get {
                return ResourceManager.GetString("SharedFollow", resourceCulture);
            }
        }
        
        public static string SharedGet {
            get {
                return ResourceManager.GetString("SharedGet", resourceCulture);
            }
        }
        
        public static string SharedHint1 {
            get {
                return ResourceManager.GetString("SharedHint1", resourceCulture);
            }
        }
        
        public static string SharedHint1_old {
            get {
                return ResourceManager.GetString("SharedHint1_old", resourceCulture);
            }
        }
        
        public static string SharedLocation {
            get {
                return ResourceManager.GetString("SharedLocation", resourceCulture);
            }
        }
        
        public static string SharedShowInMap {
            get {
                return ResourceManager.GetString("SharedShowInMap", resourceCulture);
            }
        }
        
        public static string ShareIntervall {
            get {
                return ResourceManager.GetString("ShareIntervall", resourceCulture);
            }
        }
        
        public static string ShareIsSharedLocation {
            get {
                return ResourceManager.GetString("ShareIsSharedLocation", resourceCulture);
            }
        }
        
        public static string ShareKeyHint {
            get {
                return ResourceManager.GetString("ShareKeyHint", resourceCulture);
            }
        }
        
        public static string ShareKeysHint {
            get {
                return ResourceManager.GetString("ShareKeysHint", resourceCulture);
            }
        }
        
        public static string ShareMyLocation {
            get {
                return ResourceManager.GetString("ShareMyLocation", resourceCulture);
            }
        }
        
        public static string ShareMyName {
            get {
                return ResourceManager.GetString("ShareMyName", resourceCulture);
            }
        }
        
        public static string ShareNow {
            get {
                return ResourceManager.GetString("ShareNow", resourceCulture);
            }
        }
        
        public static string ShareUrlOfSharedFolder {
            get {
                return ResourceManager.GetString("ShareUrlOfSharedFolder", resourceCulture);
            }
        }
        
        public static string ShareWithKeys {
            get {
                return ResourceManager.GetString("ShareWithKeys", resourceCulture);
            }
        }
        
        public static string ShareWithKeys_old {
            get {
                return ResourceManager.GetString("ShareWithKeys_old", resourceCulture);
            }
        }
        
        public static string ShopLinkQvmA {
            get {
                return ResourceManager.GetString("ShopLinkQvmA", resourceCulture);
            }
        }
        
        public static string StatusBarVisible {
            get {
                return ResourceManager.GetString("StatusBarVisible", resourceCulture);
            }
        }
        
        public static string StatusMapZoom {
            get {
                return ResourceManager.GetString("StatusMapZoom", resourceCulture);
            }
        }
        
        public static string StatusPageTitle {
            get {
                return ResourceManager.GetString("StatusPageTitle", resourceCulture);
            }
        }
        
        public static string StylePageTitle {
            get {
                return ResourceManager.GetString("StylePageTitle", resourceCulture);
            }
        }
        
        public static string SymbolPickerTitle {
            get {
                return ResourceManager.GetString("SymbolPickerTitle", resourceCulture);
            }
        }
        
        public static string TableAdd {
            get {
                return ResourceManager.GetString("TableAdd", resourceCulture);
            }
        }
        
        public static string TableDelete {
            get {
                return ResourceManager.GetString("TableDelete", resourceCulture);
            }
        }
        
        public static string TableDeleteMessage {
            get {
                return ResourceManager.GetString("TableDeleteMessage", resourceCulture);
            }
        }
        
        public static string TextAccuracy {
            get {
                return ResourceManager.GetString("TextAccuracy", resourceCulture);
            }
        }
        
        public static string TextAddress {
            get {
                return ResourceManager.GetString("TextAddress", resourceCulture);
            }
        }
        
        public static string TextAll {
            get {
                return ResourceManager.GetString("TextAll", resourceCulture);
            }
        }
        
        public static string TextCacheFill {
            get {
                return ResourceManager.GetString("TextCacheFill", resourceCulture);
            }
        }
        
        public static string TextCameraLed {
            get {
                return ResourceManager.GetString("TextCameraLed", resourceCulture);
            }
        }
        
        public static string TextCancelled {
            get {
                return ResourceManager.GetString("TextCancelled", resourceCulture);
            }
        }
        
        public static string TextCategorie {
            get {
                return ResourceManager.GetString("TextCategorie", resourceCulture);
            }
        }
        
        public static string TextCheckUpdate {
            get {
                return ResourceManager.GetString("TextCheckUpdate", resourceCulture);
            }
        }
        
        public static string TextClearCache {
            get {
                return ResourceManager.GetString("TextClearCache", resourceCulture);
            }
        }
        
        public static string TextCompass {
            get {
                return ResourceManager.GetString("TextCompass", resourceCulture);
            }
        }
        
        public static string TextContacts {
            get {
                return ResourceManager.GetString("TextContacts", resourceCulture);
            }
        }
        
        public static string TextContent {
            get {
                return ResourceManager.GetString("TextContent", resourceCulture);
            }
        }
        
        public static string TextCoordinate {
            get {
                return ResourceManager.GetString("TextCoordinate", resourceCulture);
            }
        }
        
        public static string TextDbInfo {
            get {
                return ResourceManager.GetString("TextDbInfo", resourceCulture);
            }
        }
        
        public static string TextDbMap {
            get {
                return ResourceManager.GetString("TextDbMap", resourceCulture);
            }
        }
        
        public static string TextDbMaps {
            get {
                return ResourceManager.GetString("TextDbMaps", resourceCulture);
            }
        }
        
        public static string TextDbMy {
            get {
                return ResourceManager.GetString("TextDbMy", resourceCulture);
            }
        }
        
        public static string TextDbRecord {
            get {
                return ResourceManager.GetString("TextDbRecord", resourceCulture);
            }
        }
        
        public static string TextDbRecords {
            get {
                return ResourceManager.GetString("TextDbRecords", resourceCulture);
            }
        }
        
        public static string TextDbRoute {
            get {
                return ResourceManager.GetString("TextDbRoute", resourceCulture);
            }
        }
        
        public static string TextDbRoutes {
            get {
                return ResourceManager.GetString("TextDbRoutes", resourceCulture);
            }
        }
        
        public static string TextDbRouteWPs {
            get {
                return ResourceManager.GetString("TextDbRouteWPs", resourceCulture);
            }
        }
        
        public static string TextDbTable {
            get {
                return ResourceManager.GetString("TextDbTable", resourceCulture);
            }
        }
        
        public static string TextDbTables {
            get {
                return ResourceManager.GetString("TextDbTables", resourceCulture);
            }
        }
        
        public static string TextDbTrack {
            get {
                return ResourceManager.GetString("TextDbTrack", resourceCulture);
            }
        }
        
        public static string TextDbTrackpoints {
            get {
                return ResourceManager.GetString("TextDbTrackpoints", resourceCulture);
            }
        }
        
        public static string TextDbTracks {
            get {
                return ResourceManager.GetString("TextDbTracks", resourceCulture);
            }
        }
        
        public static string TextDbWp {
            get {
                return ResourceManager.GetString("TextDbWp", resourceCulture);
            }
        }
        
        public static string TextDbWps {
            get {
                return ResourceManager.GetString("TextDbWps", resourceCulture);
            }
        }
        
        public static string TextDuration {
            get {
                return ResourceManager.GetString("TextDuration", resourceCulture);
            }
        }
        
        public static string TextEmpty {
            get {
                return ResourceManager.GetString("TextEmpty", resourceCulture);
            }
        }
        
        public static string TextFavourites {
            get {
                return ResourceManager.GetString("TextFavourites", resourceCulture);
            }
        }
        
        public static string TextFind {
            get {
                return ResourceManager.GetString("TextFind", resourceCulture);
            }
        }
        
        public static string TextGeneral {
            get {
                return ResourceManager.GetString("TextGeneral", resourceCulture);
            }
        }
        
        public static string TextGpsIsOff {
            get {
                return ResourceManager.GetString("TextGpsIsOff", resourceCulture);
            }
        }
        
        public static string TextGridNorth {
            get {
                return ResourceManager.GetString("TextGridNorth", resourceCulture);
            }
        }
        
        public static string TextLastPosition {
            get {
                return ResourceManager.GetString("TextLastPosition", resourceCulture);
            }
        }
        
        public static string TextLength {
            get {
                return ResourceManager.GetString("TextLength", resourceCulture);
            }
        }
        
        public static string TextLight {
            get {
                return ResourceManager.GetString("TextLight", resourceCulture);
            }
        }
        
        public static string TextLocation {
            get {
                return ResourceManager.GetString("TextLocation", resourceCulture);
            }
        }
        
        public static string TextLogin {
            get {
                return ResourceManager.GetString("TextLogin", resourceCulture);
            }
        }
        
        public static string TextLoginPassword {
            get {
                return ResourceManager.GetString("TextLoginPassword", resourceCulture);
            }
        }
        
        public static string TextLoginRegistration {
            get {
                return ResourceManager.GetString("TextLoginRegistration", resourceCulture);
            }
        }
        
        public static string TextLoginUsername {
            get {
                return ResourceManager.GetString("TextLoginUsername", resourceCulture);
            }
        }
        
        public static string TextMagneticNorth {
            get {
                return ResourceManager.GetString("TextMagneticNorth", resourceCulture);
            }
        }
        
        public static string TextMainMap {
            get {
                return ResourceManager.GetString("TextMainMap", resourceCulture);
            }
        }
        
        public static string TextManageMsMaps {
            get {
                return ResourceManager.GetString("TextManageMsMaps", resourceCulture);
            }
        }
        
        public static string TextManageMsMapsInfo {
            get {
                return ResourceManager.GetString("TextManageMsMapsInfo", resourceCulture);
            }
        }
        
        public static string TextMapContent {
            get {
                return ResourceManager.GetString("TextMapContent", resourceCulture);
            }
        }
        
        public static string TextMapDetail {
            get {
                return ResourceManager.GetString("TextMapDetail", resourceCulture);
            }
        }
        
        public static string TextMarks {
            get {
                return ResourceManager.GetString("TextMarks", resourceCulture);
            }
        }
        
        public static string TextMoonPhases {
            get {
                return ResourceManager.GetString("TextMoonPhases", resourceCulture);
            }
        }
        
        public static string TextMoreInfo {
            get {
                return ResourceManager.GetString("TextMoreInfo", resourceCulture);
            }
        }
        
        public static string TextMove {
            get {
                return ResourceManager.GetString("TextMove", resourceCulture);
            }
        }
        
        public static string TextNewMap {
            get {
                return ResourceManager.GetString("TextNewMap", resourceCulture);
            }
        }
        
        public static string TextNewRoute {
            get {
                return ResourceManager.GetString("TextNewRoute", resourceCulture);
            }
        }
        
        public static string TextNewTable {
            get {
                return ResourceManager.GetString("TextNewTable", resourceCulture);
            }
        }
        
        public static string TextNewTrack {
            get {
                return ResourceManager.GetString("TextNewTrack", resourceCulture);
            }
        }
        
        public static string TextNewVersion {
            get {
                return ResourceManager.GetString("TextNewVersion", resourceCulture);
            }
        }
        
        public static string TextNewWp {
            get {
                return ResourceManager.GetString("TextNewWp", resourceCulture);
            }
        }
        
        public static string TextNoGpsPosition {
            get {
                return ResourceManager.GetString("TextNoGpsPosition", resourceCulture);
            }
        }
        
        public static string TextNoInternet {
            get {
                return ResourceManager.GetString("TextNoInternet", resourceCulture);
            }
        }
        
        public static string TextNoInternetWifi {
            get {
                return ResourceManager.GetString("TextNoInternetWifi", resourceCulture);
            }
        }
        
        public static string TextNone {
            get {
                return ResourceManager.GetString("TextNone", resourceCulture);
            }
        }
        
        public static string TextNoNewVersion {
            get {
                return ResourceManager.GetString("TextNoNewVersion", resourceCulture);
            }
        }
        
        public static string TextNotPermitted {
            get {
                return ResourceManager.GetString("TextNotPermitted", resourceCulture);
            }
        }
        
        public static string TextNotSignedIn {
            get {
                return ResourceManager.GetString("TextNotSignedIn", resourceCulture);
            }
        }
        
        public static string TextOff {
            get {
                return ResourceManager.GetString("TextOff", resourceCulture);
            }
        }
        
        public static string TextOn {
            get {
                return ResourceManager.GetString("TextOn", resourceCulture);
            }
        }
        
        public static string TextOverlayFirst {
            get {
                return ResourceManager.GetString("TextOverlayFirst", resourceCulture);
            }
        }
        
        public static string TextPhrase {
            get {
                return ResourceManager.GetString("TextPhrase", resourceCulture);
            }
        }
        
        public static string TextPoints {
            get {
                return ResourceManager.GetString("TextPoints", resourceCulture);
            }
        }
        
        public static string TextPurchaseQvm {
            get {
                return ResourceManager.GetString("TextPurchaseQvm", resourceCulture);
            }
        }
        
        public static string TextRecent {
            get {
                return ResourceManager.GetString("TextRecent", resourceCulture);
            }
        }
        
        public static string TextRefreshSkyDrive {
            get {
                return ResourceManager.GetString("TextRefreshSkyDrive", resourceCulture);
            }
        }
        
        public static string TextRefreshWeather {
            get {
                return ResourceManager.GetString("TextRefreshWeather", resourceCulture);
            }
        }
        
        public static string TextRoads {
            get {
                return ResourceManager.GetString("TextRoads", resourceCulture);
            }
        }
        
        public static string TextRouteSummary {
            get {
                return ResourceManager.GetString("TextRouteSummary", resourceCulture);
            }
        }
        
        public static string TextSearch {
            get {
                return ResourceManager.GetString("TextSearch", resourceCulture);
            }
        }
        
        public static string TextSelectAddress {
            get {
                return ResourceManager.GetString("TextSelectAddress", resourceCulture);
            }
        }
        
        public static string TextSelectCloud {
            get {
                return ResourceManager.GetString("TextSelectCloud", resourceCulture);
            }
        }
        
        public static string TextSelectList {
            get {
                return ResourceManager.GetString("TextSelectList", resourceCulture);
            }
        }
        
        public static string TextSend {
            get {
                return ResourceManager.GetString("TextSend", resourceCulture);
            }
        }
        
        public static string TextSendMyStatus {
            get {
                return ResourceManager.GetString("TextSendMyStatus", resourceCulture);
            }
        }
        
        public static string TextSendToSomeone {
            get {
                return ResourceManager.GetString("TextSendToSomeone", resourceCulture);
            }
        }
        
        public static string TextShare {
            get {
                return ResourceManager.GetString("TextShare", resourceCulture);
            }
        }
        
        public static string TextShareAccess {
            get {
                return ResourceManager.GetString("TextShareAccess", resourceCulture);
            }
        }
        
        public static string TextShared {
            get {
                return ResourceManager.GetString("TextShared", resourceCulture);
            }
        }
        
        public static string TextShowInMap {
            get {
                return ResourceManager.GetString("TextShowInMap", resourceCulture);
            }
        }
        
        public static string TextSignedIn {
            get {
                return ResourceManager.GetString("TextSignedIn", resourceCulture);
            }
        }
        
        public static string TextSignIn {
            get {
                return ResourceManager.GetString("TextSignIn", resourceCulture);
            }
        }
        
        public static string TextSignOut {
            get {
                return ResourceManager.GetString("TextSignOut", resourceCulture);
            }
        }
        
        public static string TextSuccess {
            get {
                return ResourceManager.GetString("TextSuccess", resourceCulture);
            }
        }
        
        public static string TextSummary {
            get {
                return ResourceManager.GetString("TextSummary", resourceCulture);
            }
        }
        
        public static string TextSunMoon {
            get {
                return ResourceManager.GetString("TextSunMoon", resourceCulture);
            }
        }
        
        public static string TextToday {
            get {
                return ResourceManager.GetString("TextToday", resourceCulture);
            }
        }
        
        public static string TextTomorrow {
            get {
                return ResourceManager.GetString("TextTomorrow", resourceCulture);
            }
        }
        
        public static string TextTrackSummary {
            get {
                return ResourceManager.GetString("TextTrackSummary", resourceCulture);
            }
        }
        
        public static string TextUpdate {
            get {
                return ResourceManager.GetString("TextUpdate", resourceCulture);
            }
        }
        
        public static string TextVisitHomepage {
            get {
                return ResourceManager.GetString("TextVisitHomepage", resourceCulture);
            }
        }
        
        public static string TextWeather {
            get {
                return ResourceManager.GetString("TextWeather", resourceCulture);
            }
        }
        
        public static string TextYesterday {
            get {
                return ResourceManager.GetString("TextYesterday", resourceCulture);
            }
        }
        
        public static string TextZoomScale {
            get {
                return ResourceManager.GetString("TextZoomScale", resourceCulture);
            }
        }
        
        public static string ThisIsA {
            get {
                return ResourceManager.GetString("ThisIsA", resourceCulture);
            }
        }
        
        public static string TimePhrases {
            get {
                return ResourceManager.GetString("TimePhrases", resourceCulture);
            }
        }
        
        public static string TourenfahrerAboInput {
            get {
                return ResourceManager.GetString("TourenfahrerAboInput", resourceCulture);
            }
        }
        
        public static string TracklogResolution {
            get {
                return ResourceManager.GetString("TracklogResolution", resourceCulture);
            }
        }
        
        public static string TracklogResolutionFull {
            get {
                return ResourceManager.GetString("TracklogResolutionFull", resourceCulture);
            }
        }
        
        public static string TracklogResolutionLow {
            get {
                return ResourceManager.GetString("TracklogResolutionLow", resourceCulture);
            }
        }
        
        public static string TracklogResolutionMed {
            get {
                return ResourceManager.GetString("TracklogResolutionMed", resourceCulture);
            }
        }
        
        public static string UnSelectAll {
            get {
                return ResourceManager.GetString("UnSelectAll", resourceCulture);
            }
        }
        
        public static string UseThisWp {
            get {
                return ResourceManager.GetString("UseThisWp", resourceCulture);
            }
        }
        
        public static string VoiceNow {
            get {
                return ResourceManager.GetString("VoiceNow", resourceCulture);
            }
        }
        
        public static string VoiceTest {
            get {
                return ResourceManager.GetString("VoiceTest", resourceCulture);
            }
        }
    }
}
