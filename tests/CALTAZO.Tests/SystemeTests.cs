/*
 * Drives the Système page and the login overlay through a headless app session, seeding users into
 * the database before start where a test needs them. The helpers log in by typing into the overlay
 * entries and clicking its button, and they open Système and wait until its device id is filled.
 * The tests cover first-start admin mode, login failure and success, admin and PRO refusals, tab
 * switching, saved company and licence fields, and adding and deleting users.
 */
using CALTAZO.Models;
using CALTAZO.Services;

namespace CALTAZO.Tests;

public class SystemeTests
{
    /// <summary>
    /// Seeds one Admin and one Utilisateur, so the start shows the login overlay instead of the
    /// first-start admin mode.
    /// </summary>
    private static Task<AppSession> StartWithUsers() => AppSession.StartAsync(async db =>
    {
        await db.SaveUserAsync(new Utilisateur { Nom = "Chef Labo", MotDePasse = "c1", Role = "Admin" });
        await db.SaveUserAsync(new Utilisateur { Nom = "Marie", MotDePasse = "m1", Role = "Utilisateur" });
    });

    /// <summary>
    /// Runs on the UI thread and does not wait for the login result, so callers follow it with
    /// app.Until on the state they expect.
    /// </summary>
    private static async Task Login(AppSession app, string user, string password)
    {
        await app.Ui(() =>
        {
            HeadlessPlatform.Type(app.Page.FindByName<Entry>("EntryLoginUser"), user);
            HeadlessPlatform.Type(app.Page.FindByName<Entry>("EntryLoginPass"), password);
            HeadlessPlatform.Click(app.Button("OUVRIR LA SESSION"));
        });
    }

    private static async Task<SystemePage> OpenSysteme(AppSession app)
    {
        var page = await app.Open<SystemePage>("Système");
        // The device id entry is filled after the page opens, so waiting for it keeps tests from
        // reading or editing fields before they are set.
        await app.Until(() => page.FindByName<Entry>("EntryDeviceId").Text != null);
        return page;
    }

    [Fact]
    public async Task FirstStart_WithoutUsers_OpensAnAdminSessionInMemory_WithoutLogin()
    {
        var app = await AppSession.StartAsync();
        Assert.Contains("Bienvenue: Mode configuration activé.", app.Alerts);
        Assert.True(SessionManager.IsAdmin());
        Assert.False(await app.Ui(() => app.Page.FindByName<Grid>("LoginOverlay").IsVisible));
        // The admin session is not stored as a user: the user count stays 0.
        Assert.Equal(0, await new AromaDbService().GetUserCountAsync());
    }

    [Fact]
    public async Task Login_WrongPasswordShowsTheError_RightOneOpensTheSessionWithItsRole()
    {
        var app = await StartWithUsers();
        var overlay = await app.Ui(() => app.Page.FindByName<Grid>("LoginOverlay"));
        Assert.True(await app.Ui(() => overlay.IsVisible));
        // With users stored, the first-start welcome alert is not shown.
        Assert.DoesNotContain(app.Alerts, a => a.StartsWith("Bienvenue"));

        await Login(app, "Marie", "faux");
        // A wrong password shows the error label, keeps the overlay visible and leaves no current
        // user.
        await app.Until(() => app.Page.FindByName<Label>("LblLoginError").IsVisible);
        Assert.True(await app.Ui(() => overlay.IsVisible));
        Assert.Null(SessionManager.CurrentUser);

        await Login(app, "Marie", "m1");
        await app.Until(() => !overlay.IsVisible);
        // Marie was seeded with role Utilisateur, so IsAdmin is false.
        Assert.Equal(("Marie", false), (SessionManager.CurrentUser!.Nom, SessionManager.IsAdmin()));
    }

    [Fact]
    public async Task SystemeTile_And_FabricantsActivation_AreRefusedToNonAdmins()
    {
        var app = await StartWithUsers();
        await Login(app, "Marie", "m1");
        await app.Until(() => SessionManager.CurrentUser != null);

        await app.Ui(() => HeadlessPlatform.Tap(app.Tappable("Système")));
        await app.AlertShown("Refusé: Réservé Admin.");

        // The answer is set before the tap so that the PRO confirmation receives yes. Accepting
        // leads to the Système admin check, which refuses again, giving the second Refusé alert
        // while the main page stays.
        app.Platform.Answer(true);
        await app.Ui(() => HeadlessPlatform.Tap(app.Tappable("Fabricants")));
        await app.AlertShown("Accès Restreint: Réservé PRO. Activer ?");
        await app.Until(() => app.Alerts.Count(a => a == "Refusé: Réservé Admin.") == 2);
        Assert.IsType<MainPage>(await app.Ui(() => app.Page));
    }

    [Fact]
    public async Task FabricantsTile_WithoutLicence_FermerStays_ActiverOpensSystemeForAdmin()
    {
        var app = await AppSession.StartAsync();
        // Declining the PRO prompt keeps the main page; since first start opens an admin session,
        // accepting it afterwards opens Système.
        app.Platform.Answer(false);
        await app.Ui(() => HeadlessPlatform.Tap(app.Tappable("Fabricants")));
        await app.AlertShown("Accès Restreint: Réservé PRO. Activer ?");
        Assert.IsType<MainPage>(await app.Ui(() => app.Page));

        app.Platform.Answer(true);
        await app.Ui(() => HeadlessPlatform.Tap(app.Tappable("Fabricants")));
        await app.Until(() => app.Page is SystemePage);
    }

    [Fact]
    public async Task Tabs_ShowTheirPanelAlone()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenSysteme(app);
        string[] panels = ["TabInfo", "TabUsers", "TabNews", "TabUpdate", "TabAbout"];
        string[] buttons = ["BtnInfo", "BtnUsers", "BtnNews", "BtnUpdate", "BtnAbout"];
        // Clicking from the last button to the first checks each tab against the one shown before
        // it.
        for (int i = buttons.Length - 1; i >= 0; i--)
        {
            await app.Ui(() => HeadlessPlatform.Click(page.FindByName<Button>(buttons[i])));
            // Expected visibility is true only at the clicked index; for i = 2 that is false,
            // false, true, false, false.
            Assert.Equal(panels.Select((_, j) => j == i), await app.Ui(() => panels.Select(p => page.FindByName<VisualElement>(p).IsVisible).ToList()));
            // The clicked tab's button turns white.
            Assert.Equal(Colors.White, await app.Ui(() => page.FindByName<Button>(buttons[i]).TextColor));
        }
    }

    [Fact]
    public async Task DeviceId_IsKept_CompanyFieldsAreSaved_AndAForeignKeyLeavesTheLicenceOff()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenSysteme(app);
        var id = await app.Ui(() => page.FindByName<Entry>("EntryDeviceId").Text);
        // The device id is ID followed by four groups of four uppercase hex digits.
        Assert.Matches("^ID-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", id);

        await app.Ui(() =>
        {
            HeadlessPlatform.Type(page.FindByName<Entry>("EntrySociete"), "Arômes du Midi");
            HeadlessPlatform.Type(page.FindByName<Entry>("EntryEmail"), "labo@example.org");
            HeadlessPlatform.Click(app.Button("Enregistrer"));
            // The key is saved as typed but not accepted, so the status stays NON ACTIVÉE and
            // IsPro stays false.
            HeadlessPlatform.Type(page.FindByName<Entry>("EntryLicence"), "0000-1111-2222-3333");
            HeadlessPlatform.Click(app.Button("Valider la licence"));
        });
        await app.AlertShown("Licence: Clé enregistrée. Validation en cours...");
        Assert.Equal("NON ACTIVÉE", await app.Ui(() => page.FindByName<Label>("LblLicenceStatus").Text));
        Assert.False(LicenseManager.IsPro());

        // Leaving to the main page and opening Système again must show the same device id and
        // saved fields, so they come from storage and not from the old page.
        await app.Ui(() => HeadlessPlatform.Click(app.Button("← Retour")));
        await app.Until(() => app.Page is MainPage);
        page = await OpenSysteme(app);
        Assert.Equal((id, "Arômes du Midi", "labo@example.org", "0000-1111-2222-3333"), await app.Ui(() =>
            (page.FindByName<Entry>("EntryDeviceId").Text, page.FindByName<Entry>("EntrySociete").Text,
             page.FindByName<Entry>("EntryEmail").Text, page.FindByName<Entry>("EntryLicence").Text)));
        Assert.Equal("NON ACTIVÉE", await app.Ui(() => page.FindByName<Label>("LblLicenceStatus").Text));
    }

    [Fact]
    public async Task AddUser_NeedsNamePasswordAndRole_ThenShowsItsCard_AndCanLogIn()
    {
        var app = await AppSession.StartAsync();
        var page = await OpenSysteme(app);
        // These local functions look up the controls on each call, so they read the page's current
        // entries.
        Entry Name() => page.FindByName<Entry>("EntryUserName");
        Entry Password() => page.FindByName<Entry>("EntryUserPassword");
        Task Add() => app.Ui(() => HeadlessPlatform.Click(app.Button("Ajouter l'utilisateur")));

        // Validation checks name, then password, then role, giving one error per click, and
        // nothing is saved until all three are set.
        await Add();
        await app.AlertShown("Erreur: Veuillez entrer un nom.");
        await app.Ui(() => HeadlessPlatform.Type(Name(), "Jean Dupont"));
        await Add();
        await app.AlertShown("Erreur: Veuillez définir un mot de passe.");
        await app.Ui(() => HeadlessPlatform.Type(Password(), "j1"));
        await Add();
        await app.AlertShown("Erreur: Veuillez sélectionner un niveau.");
        Assert.Equal(0, await new AromaDbService().GetUserCountAsync());

        await app.Ui(() => page.FindByName<Picker>("PickerUserRole").SelectedItem = "Utilisateur");
        await Add();
        await app.Until(() => app.Rows("UsersList").Count == 1);
        // The card shows initials taken from the name (JD for Jean Dupont), then the name, the
        // role and a Supprimer button.
        Assert.Equal(["JD", "Jean Dupont", "Utilisateur", "Supprimer"], await app.Ui(() => app.Texts(app.Rows("UsersList")[0]).ToList()));
        // After adding, the name and password entries are cleared.
        Assert.Equal(("", ""), await app.Ui(() => (Name().Text, Password().Text)));
        // Logging in through a new service instance confirms that the user and role were saved.
        Assert.Equal("Utilisateur", (await new AromaDbService().LoginAsync("Jean Dupont", "j1"))?.Role);
    }

    [Fact]
    public async Task DeleteUser_AsksFirst_AndTheConnectedUserCannotDeleteHimself()
    {
        var app = await StartWithUsers();
        await Login(app, "Chef Labo", "c1");
        await app.Until(() => SessionManager.CurrentUser != null);
        await OpenSysteme(app);
        await app.Until(() => app.Rows("UsersList").Count == 2);
        // Finds the Supprimer button inside the UsersList row for the given name.
        Button Supprimer(string nom) => app.Button("Supprimer", app.Row(app.Page.FindByName<CollectionView>("UsersList"), nom));

        // Chef Labo is the logged-in user, so deleting his own account is refused with an alert
        // before any confirmation.
        await app.Ui(() => HeadlessPlatform.Click(Supprimer("Chef Labo")));
        await app.AlertShown("Action impossible: Vous ne pouvez pas supprimer votre propre compte alors que vous êtes connecté.");

        // Declining the confirmation leaves both users stored.
        app.Platform.Answer(false);
        await app.Ui(() => HeadlessPlatform.Click(Supprimer("Marie")));
        await app.AlertShown("Confirmation: Supprimer Marie ?");
        Assert.Equal(2, await new AromaDbService().GetUserCountAsync());

        app.Platform.Answer(true);
        await app.Ui(() => HeadlessPlatform.Click(Supprimer("Marie")));
        // Accepting removes Marie from the list and from the database.
        await app.Until(() => app.Rows("UsersList").Count == 1);
        Assert.Equal(["Chef Labo"], (await new AromaDbService().GetUsersAsync()).Select(u => u.Nom));
    }
}
