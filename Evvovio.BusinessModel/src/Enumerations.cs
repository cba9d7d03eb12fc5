using System.Diagnostics.CodeAnalysis;
using Evvovio.License.Attributes;
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
	/// <summary>
	/// Gibt an, ob eine Honorargruppe mit oder ohne Einheitssatz verrechnet wird.
	/// </summary>
	public enum EinheitssatzKennzeichen : byte
	{
		/// <summary>
		/// Hauptleistung ohne Einheitssatz
		/// </summary>
		HauptleistungOhneEinheitssatz,

		/// <summary>
		/// Hauptleistung mit einfachem Einheitssatz
		/// </summary>
		HauptleistungMitEinfachemEinheitssatz,

		/// <summary>
		/// Hauptleistung mit doppeltem Einheitssatz
		/// </summary>
		HauptleistungMitDoppeltemEinheitssatz,

		/// <summary>
		/// Hauptleistung mit dreifachem Einheitssatz
		/// </summary>
		HauptleistungMitDreifachemEinheitssatz,

		/// <summary>
		/// Hauptleistung mit vierfachem Einheitssatz
		/// </summary>
		HauptleistungMitVierfachemEinheitssatz
	}

	/// <summary>
	/// Lizenz-Module welche der Light mit seiner Lizenz-Datei lizensieren kann.
	/// </summary>
	public enum EvvovioLizenzModul
	{
		/// <summary>
		/// Basis
		/// </summary>
		Basis,

		/// <summary>
		/// Wartung
		/// </summary>
		[LicenseModule("Wartung", "WART")]
		Wartung,

		/// <summary>
		/// Aktenverwaltung
		/// </summary>
		[LicenseModule("Aktenverwaltung", "AV", AdditionRegex = @"\z+")]
		Aktenverwaltung,

		/// <summary>
		/// Leistungserfassung
		/// </summary>
		[LicenseModule("Leistungserfassung", "LE")]
		Leistungserfassung,

		/// <summary>
		/// Forderungsbetreibung
		/// </summary>
		[LicenseModule("Forderungsbetreibung", "FE")]
		Forderungsbetreibung,

		/// <summary>
		/// Fremdgeldverwaltung
		/// </summary>
		[LicenseModule("Forderungsbetreibung", "FG")]
		Fremdgeldverwaltung,

		/// <summary>
		/// Elektronischer Rechtsverkehr
		/// </summary>
		[LicenseModule("Elektronischer Rechtsverkehr", "EV")]
		Erv,

		/// <summary>
		/// Terminkalender
		/// </summary>
		[LicenseModule("Terminkalender", "TM")]
		Terminkalender,

		/// <summary>
		/// Statistik Leistungen
		/// </summary>
		[LicenseModule("Statistik Leistungen", "ST")]
		StatistikLeistungen,

		/// <summary>
		/// Statistik Betreibung /Berichte
		/// </summary>
		[LicenseModule("Statistik Betreibung /Berichte", "SF")]
		StatistikBetreibungBerichte,

		/// <summary>
		/// Buchhaltung
		/// </summary>
		[LicenseModule("Buchhaltung", "BH")]
		Buchhaltung,

		/// <summary>
		/// Verbindung Buchhaltung
		/// </summary>
		[LicenseModule("Verbindung Buchhaltung", "VB")]
		VerbindungBuchhaltung,

		/// <summary>
		/// Zinsen- und Raten-Berechnung
		/// </summary>
		[LicenseModule("Zinsen- und Raten-Berechnung", "ZR")]
		ZinsenRatenBerechnung,

		/// <summary>
		/// Index-Berechnung
		/// </summary>
		[LicenseModule("Index-Berechnung", "IR")]
		IndexBerechnung,

		/// <summary>
		/// Datenaustausch
		/// </summary>
		[LicenseModule("Datenaustausch", "DA")]
		Datenaustausch,

		/// <summary>
		/// Security
		/// </summary>
		[LicenseModule("Security", "SE")]
		Security,

		/// <summary>
		/// Insolvenz
		/// </summary>
		[LicenseModule("Insolvenz", "IN")]
		Insolvenz,

		/// <summary>
		/// Phone & Memo
		/// </summary>
		[LicenseModule("Phone & Memo", "MA")]
		PhoneMemo,

		/// <summary>
		/// Datenimport
		/// </summary>
		[LicenseModule("Datenimport", "IM")]
		Datenimport,

		/// <summary>
		/// Telefonie
		/// </summary>
		[LicenseModule("Telefonie", "TS")]
		Telefonie,

		/// <summary>
		/// InternetAkteneinsicht
		/// </summary>
		[LicenseModule("Internet Akteneinsicht", "AI")]
		InternetAkteneinsicht,

		/// <summary>
		/// Vorschreibungsverwaltung RAK
		/// </summary>
		[LicenseModule("Vorschreibungsverwaltung RAK", "VV")]
		VorschreibungsverwaltungRAK,

		/// <summary>
		/// Mehrere Datenbestände
		/// </summary>
		[LicenseModule("Mehrere Datenbestände", "DB")]
		MehrereDatenbestände,

		/// <summary>
		/// Dokumentverwaltung
		/// </summary>
		[LicenseModule("Dokumentverwaltung", "DV")]
		Dokumentverwaltung,

		/// <summary>
		/// GB/FB-Assistent
		/// </summary>
		[LicenseModule("GB/FB-Assistent", "GbFb")]
		GBFBAssistent,

		/// <summary>
		/// Mobile Lizenzen
		/// </summary>
		[LicenseModule("Mobile Lizenzen", "MOB")]
		MobileLizenzen,

		/// <summary>
		/// Registrierkasse
		/// </summary>
		[LicenseModule("Registrierkasse", "RK")]
		Registrierkasse,

		/// <summary>
		/// Vertragsassistent
		/// </summary>
		[LicenseModule("Vertragsassistent", "VA")]
		Vertragsassistent,

		/// <summary>
		/// Volltextsuche
		/// </summary>
		[LicenseModule("Volltextsuche", "VS")]
		Volltextsuche,

		/// <summary>
		/// Elektronisches Treuhandbuch
		/// </summary>
		[LicenseModule("Elektronisches Treuhandbuch", "TH")]
		ETreuhandbuch,

		/// <summary>
		/// Markenverwaltung
		/// </summary>
		[LicenseModule("Markenverwaltung", "MV")]
		Markenverwaltung,

		/// <summary>
		/// ADVOCOM Integration
		/// </summary>
		[LicenseModule("ADVOCOM Integration", "AC")]
		ADVOCOM,

		/// <summary>
		/// Pdf (Optical Character Recognition und Splitting Funktionen)
		/// </summary>
		[LicenseModule("Pdf", "PDF")]
		Pdf
	}

	/// <summary>
	/// Identifiziert die Art eines Dokuments.
	/// </summary>
	[TypeMetadata("Dokumentart")]
	public enum DokumentArt
	{
		/// <summary>
		/// Keine
		/// </summary>
		[MemberMetadata("Keine", ShortLabel = "")]
		Keine = 0,

		/// <summary>
		/// Eingehendes Mail
		/// </summary>
		[MemberMetadata("eingehendes Mail", ShortLabel = "")]
		MailEmpfangen = 1,

		/// <summary>
		/// Ausgehendes Mail
		/// </summary>
		[MemberMetadata("ausgehendes Mail", ShortLabel = "")]
		MailGesendet = 2,

		/// <summary>
		/// ExekutionsRegister
		/// </summary>
		[MemberMetadata("Exekutionsregister", ShortLabel = "")]
		ExekutionsRegister = 4,

		/// <summary>
		/// HonorarEntwurf
		/// </summary>
		[MemberMetadata("Honorarentwurf", ShortLabel = "")]
		HonorarEntwurf = 5
	}

	/// <summary>
	/// Identifiziert ein Element von DataDispatcher.
	/// </summary>
	public enum DataDispatcherItemArt
	{
		/// <summary>
		/// Weberv
		/// </summary>
		WebErv = 1,

		/// <summary>
		/// Termin
		/// </summary>
		Termin = 2,

		/// <summary>
		/// Dokument
		/// </summary>
		Dokument = 4,

		/// <summary>
		/// Leistung
		/// </summary>
		Leistung = 8,

		/// <summary>
		/// Betreibung
		/// </summary>
		Betreibung = 16,

		/// <summary>
		/// Forderung
		/// </summary>
		Forderung = 32,

		/// <summary>
		/// Titel
		/// </summary>
		Titel = 64,

		/// <summary>
		/// OP
		/// </summary>
		OffenerPosten = 128,

		/// <summary>
		/// Zahlung schuldner
		/// </summary>
		ZahlungSchuldner = 256,

		/// <summary>
		/// Zahlung schuldner (name used by the polling dispatcher)
		/// </summary>
		Zahlung = ZahlungSchuldner,

		/// <summary>
		/// Akt (name used by SeldaRen.Data)
		/// </summary>
		Akte = Akt,

		/// <summary>
		/// Dokument (name used by SeldaRen.Data)
		/// </summary>
		Schriftstueck = Dokument,

		/// <summary>
		/// weberv hin
		/// </summary>
		WebErvHin = WebErv | 512,

		/// <summary>
		/// weberv rueck
		/// </summary>
		WebErvRück = WebErv | 1024,

		/// <summary>
		/// Bankforderung
		/// </summary>
		Bankforderung = 8192,

		/// <summary>
		/// Person
		/// </summary>
		Person = 16384,

		/// <summary>
		/// Fremdgeld
		/// </summary>
		Fremdgeld = 32768,

		/// <summary>
		/// RkBuchung
		/// </summary>
		RkBuchung = 65536,

		/// <summary>
		/// Anruf
		/// </summary>
		Anruf = 131072,

		/// <summary>
		/// Registrierkasse
		/// </summary>
		Registrierkasse = 262144,

		/// <summary>
		/// Markenregistrierung
		/// </summary>
		Markenregistrierung = 524288,

		/// <summary>
		/// Akt
		/// </summary>
		Akt = 1048576,

		/// <summary>
		/// InsolvenzAnmeldung
		/// </summary>
		InsolvenzAnmeldung = 2097152,

		/// <summary>
		/// DMS-Element
		/// </summary>
		DmsElement = 4194304
	}

	/// <summary>
	/// Definiert Grund für eine Datenänderung
	/// </summary>
	public enum DataDispatcherReason
	{
		/// <summary>
		/// bestehende Werte geändert
		/// </summary>
		Change = 1,

		/// <summary>
		/// Neu hinzugekommen
		/// </summary>
		New = 2,

		/// <summary>
		/// Gelöscht.
		/// </summary>
		Delete = 8,

		/// <summary>
		/// Noch nicht gespeichert
		/// </summary>
		BeforeSave = 16,

		/// <summary>
		/// Neu hinzugekommen (name used by the polling dispatcher)
		/// </summary>
		Insert = New,

		/// <summary>
		/// bestehende Werte geändert (name used by the polling dispatcher)
		/// </summary>
		Update = Change,

		/// <summary>
		/// Neu hinzugekommen (name used by SeldaRen.Data)
		/// </summary>
		Create = New,

		/// <summary>
		/// bestehende Werte geändert (name used by SeldaRen.Data)
		/// </summary>
		Modify = Change,

		/// <summary>
		/// gelöscht (name used by SeldaRen.Data)
		/// </summary>
		Deleted = Delete,

		/// <summary>
		/// Neu hinzugekommen (name used by the history)
		/// </summary>
		ItemCreated = New,

		/// <summary>
		/// bestehende Werte geändert (name used by the history)
		/// </summary>
		ItemModified = Change,

		/// <summary>
		/// gelöscht (name used by the history)
		/// </summary>
		ItemDeleted = Delete
	}

	/// <summary>
	/// Identifiziert ein DMS.
	/// </summary>
	public enum DmsId
		: short
	{
		/// <summary>
		/// Dateisystem
		/// </summary>
		FileSystem = 0,

		/// <summary>
		/// Sharepoint
		/// </summary>
		Sharepoint = 1,

		/// <summary>
		/// Autonomy
		/// </summary>
		Autonomy = 2,

		/// <summary>
		/// Autonomy (Test)
		/// </summary>
		AutonomyTest = 3,

		/// <summary>
		/// EDocs
		/// </summary>
		EDocs = 4,

		/// <summary>
		/// DOMEA
		/// </summary>
		DOMEA = 5,

		/// <summary>
		/// Extern (GesinDMS 'old way' mittels RDF und GesinDMS-Session)
		/// </summary>
		External = 6,

		/// <summary>
		/// iManage
		/// </summary>
		IManage = 7
	}

	/// <summary>
	/// Definiert den Typ des Teilpfades
	/// </summary>
	[TypeMetadata("Typ des Teilpfades")]
	public enum DmsElementType
	{
		/// <summary>
		/// Unbekannt
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Dateisystem-Server
		/// </summary>
		FileSystemRoot = 5,

		/// <summary>
		/// Dateisystem-Verzeichnis
		/// </summary>
		FileSystemFolder = 10,

		/// <summary>
		/// Dateisystem-Datei
		/// </summary>
		FileSystemDocument = 15,

		/// <summary>
		/// SharePoint-Server
		/// </summary>
		SharePointServer = 100,

		/// <summary>
		/// SharePoint-ContentDatenbank
		/// </summary>
		SharePointContentDatabase = 105,

		/// <summary>
		/// SharePoint-SiteKollektion
		/// </summary>
		SharePointSiteCollection = 110,

		/// <summary>
		/// SharePoint-Site
		/// </summary>
		SharePointSite = 115,

		/// <summary>
		/// SharePoint-Systemverzeichnis
		/// </summary>
		SharePointSystemFolder = 120,

		/// <summary>
		/// SharePoint-Systemdatei
		/// </summary>
		SharePointSystemFile = 125,

		/// <summary>
		/// SharePoint-Einfache Liste
		/// </summary>
		SharePointSimpleList = 130,

		/// <summary>
		/// SharePoint-Bibliothek-Liste
		/// </summary>
		SharePointLibraryList = 131,

		/// <summary>
		/// SharePoint-Listenelement
		/// </summary>
		SharePointListItem = 150,

		/// <summary>
		/// SharePoint-Dokument
		/// </summary>
		SharePointDocument = 151,

		/// <summary>
		/// SharePoint-Verzeichnis
		/// </summary>
		SharePointFolder = 152,

		/// <summary>
		/// Autonomy-Server
		/// </summary>
		AutonomyRoot = 300,

		/// <summary>
		/// Autonomy-Allgemeines Element
		/// </summary>
		AutonomyItem = 305,

		/// <summary>
		/// DOMEA-Server
		/// </summary>
		DomeaRoot = 400,

		/// <summary>
		/// DOMEA-Datei
		/// </summary>
		DomeaItem = 405,

		/// <summary>
		/// EDCOS-Server
		/// </summary>
		EDocsRoot = 500,

		/// <summary>
		/// EDCOS-Datei
		/// </summary>
		EDocsItem = 505,

		/// <summary>
		/// iManage-Server
		/// </summary>
		IManageRoot = 600,

		/// <summary>
		/// iManage-Verzeichnis
		/// </summary>
		IManageFolder = 605,

		/// <summary>
		/// iManage-Dokument
		/// </summary>
		IManageDocument = 610,

		/// <summary>
		/// FileNet-CM3 (flaches DMS, Pfade "::AUT"); die Werte ab hier sind für die DMS-Erweiterungen in Evvovio.Dokumentverwaltung.Common vergeben
		/// </summary>
		FilenetCM3 = 700,

		/// <summary>
		/// FileNet-CM3-Eintrag
		/// </summary>
		FilenetCM3_FoldersAndFiles = 705,

		/// <summary>
		/// Expertenmaster (flaches DMS, Pfade "::HDM")
		/// </summary>
		Expertenmaster = 800,

		/// <summary>
		/// Expertenmaster-Eintrag
		/// </summary>
		Expertenmaster_FoldersAndFiles = 805,

		/// <summary>
		/// Eintrag unter dem Stammelement eines unbekannten DMS
		/// </summary>
		Unknown_FoldersAndFiles = 1,

		/// <summary>
		/// Extern
		/// </summary>
		[SuppressMessage(
				"StyleCop.CSharp.DocumentationRules",
				"SA1600:Elements should be documented",
				Justification = "Weitere Doku nicht möglich ohne DMS-System")]
		External = 5000,

		/// <summary>
		/// Extern
		/// </summary>
		[SuppressMessage(
				"StyleCop.CSharp.DocumentationRules",
				"SA1600:Elements should be documented",
				Justification = "Weitere Doku nicht möglich ohne DMS-System")]
		ExternalItem = 5005
	}
}
