/*
 * A settings page with five tabbed panels covering company details, a licence key, user accounts,
 * and panels this file only shows or hides. Company details and the licence key are kept in MAUI
 * Preferences. The licence is checked by hashing a per-install device ID with a salt and comparing
 * the result to the entered key. Users are loaded, added and deleted through the database service,
 * and the list is reloaded after each change. On appearing, the device ID must be written to its
 * field before LoadInfos runs, because the licence check reads the ID back from that field.
 */
using CALTAZO.Services;
using Microsoft.Maui.Storage; // Pour sauvegarder la licence et infos
using System.Security.Cryptography; // Pour le MD5
using System.Text;

namespace CALTAZO;

public partial class SystemePage : ContentPage
{
    /// <summary>
    /// Shared by the load, add and delete handlers so that all three work against the same service
    /// instance.
    /// </summary>
    private readonly AromaDbService _dbService;

    public SystemePage(AromaDbService dbService)
    {
        InitializeComponent();
        UsersList.ItemTemplate = new DataTemplate(new cl(this).LoadDataTemplate);
        _dbService = dbService;
    }

    /// <summary>
    /// Builds its own service instance when the page is created without one being passed in.
    /// </summary>
    public SystemePage() : this(new AromaDbService()) { }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The device ID and stored details are only filled in once the user list has finished
        // loading.
        await ChargerUtilisateurs();

        // 1. Générer/Afficher l'ID Machine
        string id = GetDeviceId();
        EntryDeviceId.Text = id;

        // 2. Charger les infos sauvegardées (si existantes)
        LoadInfos();
    }

    // --- NAVIGATION ---
    private async void OnRetourClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    // --- GESTION ONGLETS ---
    private void OnTabClicked(object sender, EventArgs e)
    {
        var btn = sender as Button;
        // CommandParameter must be "Info", "Users", "News", "Update" or "About". Any other value
        // hides all five panels.
        string tab = btn.CommandParameter.ToString();

        // Clears the styling of every tab first, so that only the clicked button keeps the active
        // colours set below.
        ResetTabs();

        // Style Actif
        if (Application.Current.Resources.TryGetValue("LabPrimary", out var p)) btn.BackgroundColor = (Color)p;
        else btn.BackgroundColor = Colors.Teal;
        btn.TextColor = Colors.White;

        // Visibilité
        TabInfo.IsVisible = (tab == "Info");
        TabUsers.IsVisible = (tab == "Users");
        TabNews.IsVisible = (tab == "News");
        TabUpdate.IsVisible = (tab == "Update");
        TabAbout.IsVisible = (tab == "About");
    }

    /// <summary>
    /// Falls back to Colors.Gray for the text when the "Gray500" resource is missing.
    /// </summary>
    private void ResetTabs()
    {
        Color txt = Colors.Gray;
        if (Application.Current.Resources.TryGetValue("Gray500", out var g)) txt = (Color)g;

        BtnInfo.BackgroundColor = BtnUsers.BackgroundColor = BtnNews.BackgroundColor = Colors.Transparent;
        BtnAbout.BackgroundColor = BtnUpdate.BackgroundColor = Colors.Transparent;

        BtnInfo.TextColor = BtnUsers.TextColor = BtnNews.TextColor = txt;
        BtnAbout.TextColor = BtnUpdate.TextColor = txt;
    }

    // --- ONGLET 1 : INFO & LICENCE ---
    private void LoadInfos()
    {
        EntryLicence.Text = Preferences.Get("Sys_Licence", string.Empty);
        EntrySociete.Text = Preferences.Get("Sys_Societe", string.Empty);
        EntryTva.Text = Preferences.Get("Sys_Tva", string.Empty);
        EntryNom.Text = Preferences.Get("Sys_Nom", string.Empty);
        EntryPrenom.Text = Preferences.Get("Sys_Prenom", string.Empty);
        EntryTel.Text = Preferences.Get("Sys_Tel", string.Empty);
        EntryEmail.Text = Preferences.Get("Sys_Email", string.Empty);
        EntryLivraison.Text = Preferences.Get("Sys_Livraison", string.Empty);
        EntryFacturation.Text = Preferences.Get("Sys_Facturation", string.Empty);

        // Runs after the fields are filled, so the status label reflects the key stored in
        // Preferences.
        CheckLicenceStatus();
    }

    private async void OnSaveInfosClicked(object sender, EventArgs e)
    {
        // The licence key is not saved here; only OnValiderLicenceClicked stores it.
        Preferences.Set("Sys_Societe", EntrySociete.Text);
        Preferences.Set("Sys_Tva", EntryTva.Text);
        Preferences.Set("Sys_Nom", EntryNom.Text);
        Preferences.Set("Sys_Prenom", EntryPrenom.Text);
        Preferences.Set("Sys_Tel", EntryTel.Text);
        Preferences.Set("Sys_Email", EntryEmail.Text);
        Preferences.Set("Sys_Livraison", EntryLivraison.Text);
        Preferences.Set("Sys_Facturation", EntryFacturation.Text);

        await DisplayAlert("Système", "Les informations de l'entreprise ont été mises à jour.", "OK");
    }

    private async void OnValiderLicenceClicked(object sender, EventArgs e)
    {
        // A blank entry returns without saving, so any previously stored key stays in place.
        if (string.IsNullOrWhiteSpace(EntryLicence.Text)) return;

        // Sauvegarde la clé
        Preferences.Set("Sys_Licence", EntryLicence.Text);

        await DisplayAlert("Licence", "Clé enregistrée. Validation en cours...", "OK");
        // The status is recomputed only after the alert is dismissed.
        CheckLicenceStatus();
    }

    private string GetDeviceId()
    {
        string id = Preferences.Get("App_Device_ID", string.Empty);

        // A new ID is generated only when none is stored. Because it includes a fresh Guid, it
        // cannot be derived again from the device. It stays stable only through the saved
        // preference, and a lost preference gives a new ID, which no longer matches an existing
        // key.
        if (string.IsNullOrEmpty(id))
        {
            // GÉNÉRATION D'UN ID PROPRE (Style Windows/Android)
            // On prend un mélange de Nom + Modèle + Aléatoire
            string rawSource = Microsoft.Maui.Devices.DeviceInfo.Name + Microsoft.Maui.Devices.DeviceInfo.Model + Guid.NewGuid().ToString();

            using (MD5 md5 = MD5.Create())
            {
                // On hash pour avoir un truc stable
                byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(rawSource));
                // The 16-byte MD5 hash becomes 32 hex characters once the dashes are removed. Only
                // the first 16 of them are kept.
                string fullHex = BitConverter.ToString(hash).Replace("-", ""); // ex: A1B2C3...

                // On garde 16 caractères
                string stableHex = fullHex.Substring(0, 16);

                // Format demandé : ID-XXXX-XXXX-XXXX-XXXX
                id = $"ID-{stableHex.Substring(0, 4)}-{stableHex.Substring(4, 4)}-{stableHex.Substring(8, 4)}-{stableHex.Substring(12, 4)}";
            }
            Preferences.Set("App_Device_ID", id);
        }

        return id; // Retourne quelque chose comme "ID-A1B2-C3D4-E5F6-1234"
    }

    private void CheckLicenceStatus()
    {
        string currentKey = Preferences.Get("Sys_Licence", string.Empty);
        // Reads the ID from the on-screen field, so this needs the field filled in by OnAppearing
        // first.
        string deviceId = EntryDeviceId.Text; // L'ID de la machine

        if (IsValidLicense(deviceId, currentKey))
        {
            LblLicenceStatus.Text = "ACTIVÉE (PRO)";
            LblLicenceStatus.TextColor = Colors.Green;
        }
        else
        {
            LblLicenceStatus.Text = "NON ACTIVÉE";
            LblLicenceStatus.TextColor = Colors.Red;
        }
    }

    // --- VÉRIFICATION SÉCURISÉE (AVEC SEL) ---
    private bool IsValidLicense(string idDebridage, string cleUtilisateur)
    {
        // An empty key or an empty ID is always treated as not activated.
        if (string.IsNullOrEmpty(cleUtilisateur) || string.IsNullOrEmpty(idDebridage)) return false;

        // 1. TON SECRET (Garde-le bien précieux !)
        string salt = "LICENCE_SALT_PLACEHOLDER";

        // 2. On génère la clé attendue pour CET ID
        // Formule : MD5(ID + SECRET)
        string attendu = GenerateHash(idDebridage + salt);

        // 3. Comparaison
        return cleUtilisateur.Replace("-", "").ToUpper() == attendu.Replace("-", "").ToUpper();
    }

    /// <summary>
    /// Returns only the first 16 of the 32 hex digits, grouped by four as "XXXX-XXXX-XXXX-XXXX".
    /// </summary>
    private string GenerateHash(string input)
    {
        using (MD5 md5 = MD5.Create())
        {
            // Encoding.ASCII turns any non-ASCII character into '?' before hashing.
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) sb.Append(hash[i].ToString("X2"));
            string full = sb.ToString();
            return $"{full.Substring(0, 4)}-{full.Substring(4, 4)}-{full.Substring(8, 4)}-{full.Substring(12, 4)}";
        }
    }

    // --- ONGLET 2 : UTILISATEURS ---
    private async Task ChargerUtilisateurs()
    {
        var users = await _dbService.GetUsersAsync();
        UsersList.ItemsSource = users;
    }

    private async void OnAddUserClicked(object sender, EventArgs e)
    {
        // The checks run in order: name, then password, then role. Only the first failing check is
        // reported.
        if (string.IsNullOrWhiteSpace(EntryUserName.Text))
        {
            await DisplayAlert("Erreur", "Veuillez entrer un nom.", "OK");
            return;
        }
        if (string.IsNullOrWhiteSpace(EntryUserPassword.Text))
        {
            await DisplayAlert("Erreur", "Veuillez définir un mot de passe.", "OK");
            return;
        }
        if (PickerUserRole.SelectedIndex == -1)
        {
            await DisplayAlert("Erreur", "Veuillez sélectionner un niveau.", "OK");
            return;
        }

        var newUser = new CALTAZO.Models.Utilisateur
        {
            Nom = EntryUserName.Text,
            MotDePasse = EntryUserPassword.Text,
            Role = PickerUserRole.SelectedItem.ToString()
        };

        await _dbService.SaveUserAsync(newUser);

        // Only the name and password are cleared; the picker keeps the selected role.
        EntryUserName.Text = string.Empty;
        EntryUserPassword.Text = string.Empty;

        await ChargerUtilisateurs();
    }

    private async void OnDeleteUserClicked(object sender, EventArgs e)
    {
        var btn = sender as Button;
        var userToDelete = btn?.CommandParameter as CALTAZO.Models.Utilisateur;

        if (userToDelete != null)
        {
            // 1. Sécurité : On vérifie si c'est l'utilisateur actuellement connecté
            if (userToDelete.Nom == CALTAZO.Services.SessionManager.CurrentUser?.Nom)
            {
                await DisplayAlert("Action impossible", "Vous ne pouvez pas supprimer votre propre compte alors que vous êtes connecté.", "OK");
                return;
            }

            // 2. Suppression normale
            bool answer = await DisplayAlert("Confirmation", "Supprimer " + userToDelete.Nom + " ?", "Oui", "Non");

            if (answer)
            {
                await _dbService.DeleteUserAsync(userToDelete);
                // Reloads the list so the deleted row disappears from the display.
                await ChargerUtilisateurs();
            }
        }
    }
}
