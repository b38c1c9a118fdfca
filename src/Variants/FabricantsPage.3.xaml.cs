/*
 * Shows a list of writers, either every writer in the database or only those of one lab, and lets
 * the user search it, check rows, delete one or many, add a writer and start an email. The
 * constructor stores the lab and mode and starts LoadWritersAsync without waiting for it, so the
 * list fills after the page is built. Loading fills the bound LabFabricants collection and copies
 * it into _allLabFabricants, which search, clear and delete all work from. Checked rows are
 * tracked in SelectedWriters as the underlying writer objects. Every delete path removes the same
 * row from both lists, but only after the database reports affected rows.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics.Text;

namespace CALTAZO;

// ================================================================
//  Fabricants Page Code-Behind
//  ✔ Batch selection & deletion
//  ✔ Search writers
//  ✔ Shows ONLY selected lab's writers (or all writers)
//  ✔ ADD WRITER BUTTON - Create new writer with lab assignment
// ================================================================

public partial class FabricantsPage : ContentPage
{
    // ----------------------------------------------------------
    //  Data collections
    // ----------------------------------------------------------
    public ObservableCollection<WriterDisplayItem> LabFabricants { get; } = new();
    /// <summary>
    /// Holds the writer objects behind the checked rows, not the display items, so removal and
    /// Contains go through the writer's equality.
    /// </summary>
    public ObservableCollection<Layouts_PersonnePhysique> SelectedWriters { get; } = new();
    /// <summary>
    /// Full loaded list kept apart from LabFabricants, so a search can narrow the shown list and
    /// later widen it again from here.
    /// </summary>
    private List<WriterDisplayItem> _allLabFabricants = new();
    private DatabaseService? _dbService;
    /// <summary>
    /// Null means no lab: adding a writer is refused and, unless _showAll is set, loading shows an
    /// empty list.
    /// </summary>
    private Layouts_PersonnePhysique? _currentLab;
    /// <summary>
    /// When true, loading ignores _currentLab entirely and reads every writer.
    /// </summary>
    private bool _showAll = false;

    // ----------------------------------------------------------
    //  Constructor
    // ----------------------------------------------------------
    public FabricantsPage(Layouts_PersonnePhysique? selectedLab, bool showAll = false)
    {
        InitializeComponent();
        // The page is its own binding source, so the XAML binds straight to LabFabricants and
        // SelectedWriters.
        BindingContext = this;

        // Each page instance gets its own database service, used by loading and by both delete
        // paths.
        _dbService = new DatabaseService();
        _currentLab = selectedLab;
        _showAll = showAll;

        // Set page title
        if (selectedLab != null)
            Title = $"Writers - {selectedLab.Nom}";
        else if (showAll)
            Title = "All Writers";
        else
            Title = "Writers";

        // ✅ Load writers on page load
        _ = LoadWritersAsync();
    }

    // ----------------------------------------------------------
    //  Designer constructor (optional)
    // ----------------------------------------------------------
    public FabricantsPage()
    {
        // Only builds the visual tree: no service, lab or mode is set and no writers are loaded.
        InitializeComponent();
    }

    // ----------------------------------------------------------
    //  Load writers from database
    // ----------------------------------------------------------
    private async Task LoadWritersAsync()
    {
        try
        {
            // The collections are bound to the UI, so they are changed on the main thread. The
            // selection is reset too, so no checked writer from an earlier load remains.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                LabFabricants.Clear();
                SelectedWriters.Clear();
            });

            var writers = new List<Layouts_PersonnePhysique>();

            // The all-writers mode takes precedence, so a lab passed together with showAll true
            // still shows every writer.
            if (_showAll)
            {
                // Show ALL writers from database
                writers = await _dbService!.GetAllWritersAsync();

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var writer in writers)
                    {
                        // Each writer gets a fresh display item that starts unchecked, matching
                        // the selection just cleared.
                        LabFabricants.Add(new WriterDisplayItem
                        {
                            Writer = writer,
                            Name = writer.Nom,
                            Email = writer.Email,
                            Phone = writer.Phone,
                            Category = writer.WriterCategory,
                            IsSelected = false
                        });
                    }
                });
            }
            else
            {
                // Show ONLY the selected lab's writers
                if (_currentLab != null)
                {
                    // Only writers linked to this lab's Id are read.
                    writers = await _dbService!.GetWritersByLabAsync(_currentLab.Id);
                }
                else
                {
                    // No lab selected: show nothing
                    writers = new List<Layouts_PersonnePhysique>();
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var writer in writers)
                    {
                        LabFabricants.Add(new WriterDisplayItem
                        {
                            Writer = writer,
                            Name = writer.Nom,
                            Email = writer.Email,
                            Phone = writer.Phone,
                            Category = writer.WriterCategory,
                            IsSelected = false
                        });
                    }
                });

                // Set title for lab-specific view
                string labName = _currentLab?.Nom ?? "All";
                // Replaces the constructor's title. With no lab and showAll false, "Writers"
                // becomes "Writers - All" even though the list is empty.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Title = $"Writers - {labName}";
                });
            }

            // Store all writers for search/filter
            _allLabFabricants = LabFabricants.ToList();
            // The snapshot taken just before this holds the same item objects as LabFabricants, so
            // checking a row changes the item seen through both lists.
            LblTitle.Text = $"Writers ({LabFabricants.Count})";
            LblCount.Text = $"{LabFabricants.Count} writers";
        }
        catch (Exception ex)
        {
            // On failure the lists stay as cleared at the start and the labels keep their earlier
            // text.
            Debug.WriteLine($"LoadWritersAsync error: {ex.Message}");
            await DisplayAlert("Error", $"Failed to load writers: {ex.Message}", "OK");
        }
    }

    // ----------------------------------------------------------
    //  Checkbox change handler
    // ----------------------------------------------------------
    private void OnFabricantCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        // Events from a checkbox whose row is not a writer display item are ignored.
        if (sender is not CheckBox cb || cb.BindingContext is not WriterDisplayItem item)
            return;

        if (e.Value)
        {
            // The Contains check keeps each writer in the selection at most once.
            if (!SelectedWriters.Contains(item.Writer))
                SelectedWriters.Add(item.Writer);
        }
        else
        {
            SelectedWriters.Remove(item.Writer);
        }

        LblSelectedCount.Text = $"{SelectedWriters.Count} selected";
    }

    // ----------------------------------------------------------
    //  Search handler
    // ----------------------------------------------------------
    private void OnSearchTextChanged(object? sender, TextChangedEventArgs e)
    {
        // The query is lowercased and matched against lowercased name and email, so "Ann" finds
        // "Joanna". Phone is matched as typed.
        string query = e.NewTextValue?.ToLower() ?? "";

        // An empty or whitespace query puts the whole snapshot back.
        if (string.IsNullOrWhiteSpace(query))
        {
            LabFabricants.Clear();
            foreach (var item in _allLabFabricants)
                LabFabricants.Add(item);
        }
        else
        {
            // Filtering always starts from the snapshot, not from the rows now shown, so changing
            // the query can bring back rows an earlier query hid.
            var filtered = _allLabFabricants
                .Where(w =>
                    (w.Name ?? "").ToLower().Contains(query) ||
                    (w.Email ?? "").ToLower().Contains(query) ||
                    (w.Phone ?? "").Contains(query))
                .ToList();

            LabFabricants.Clear();
            foreach (var item in filtered)
                LabFabricants.Add(item);
        }

        // The labels count the rows now shown, not the total loaded.
        LblTitle.Text = $"Writers ({LabFabricants.Count})";
        LblCount.Text = $"{LabFabricants.Count} writers";
    }

    // ----------------------------------------------------------
    //  Clear search
    // ----------------------------------------------------------
    private void OnClearSearchClicked(object? sender, EventArgs e)
    {
        // Clears the search box and shows the whole snapshot again.
        SearchBar.Text = "";
        LabFabricants.Clear();
        foreach (var item in _allLabFabricants)
            LabFabricants.Add(item);
    }

    // ----------------------------------------------------------
    //  Select all
    // ----------------------------------------------------------
    private void OnSelectAllClicked(object? sender, EventArgs e)
    {
        // Only the rows now shown are selected. With 10 loaded and a search showing 3, the result
        // is "3 selected", because the earlier selection is cleared first.
        SelectedWriters.Clear();
        foreach (var item in LabFabricants)
        {
            item.IsSelected = true;
            SelectedWriters.Add(item.Writer);
        }

        LblSelectedCount.Text = $"{SelectedWriters.Count} selected";
    }

    // ----------------------------------------------------------
    //  Deselect all
    // ----------------------------------------------------------
    private void OnDeselectAllClicked(object? sender, EventArgs e)
    {
        // Only shown rows are unchecked, but the whole selection list is emptied, including
        // writers hidden by the search.
        foreach (var item in LabFabricants)
            item.IsSelected = false;

        SelectedWriters.Clear();
        LblSelectedCount.Text = $"{SelectedWriters.Count} selected";
    }

    // ----------------------------------------------------------
    //  ADD WRITER BUTTON HANDLER
    // ----------------------------------------------------------
    private async void OnAddWriterClicked(object? sender, EventArgs e)
    {
        // A new writer is assigned to the current lab, so the action needs one.
        if (_currentLab == null)
        {
            await DisplayAlert("Error", "No lab selected", "OK");
            return;
        }

        // The add page opens as a modal and is given the current lab.
        await Navigation.PushModalAsync(new LabChefAddWriterPage(_currentLab));
    }

    // ----------------------------------------------------------
    //  Delete single
    // ----------------------------------------------------------
    private async void OnDeleteClicked(object? sender, EventArgs e)
    {
        // The row's display item comes from the button's binding context.
        if (sender is not Button btn || btn.BindingContext is not WriterDisplayItem item)
            return;

        // Nothing is deleted unless the user answers Yes.
        bool confirm = await DisplayAlert(
            "Delete",
            $"Delete '{item.Name}'?",
            "Yes", "No");

        if (!confirm)
            return;

        try
        {
            // A positive row count means the delete took effect. Only then is the row removed from
            // the shown list, the snapshot and the selection.
            int result = await _dbService!.DeleteWriterAsync(item.Writer);

            if (result > 0)
            {
                LabFabricants.Remove(item);
                _allLabFabricants.Remove(item);
                SelectedWriters.Remove(item.Writer);
                LblSelectedCount.Text = $"{SelectedWriters.Count} selected";
                LblTitle.Text = $"Writers ({LabFabricants.Count})";
                LblCount.Text = $"{LabFabricants.Count} writers";
                // The selection count is refreshed because the deleted writer may have been
                // checked.
                await DisplayAlert("✓ Success", "Writer deleted successfully", "OK");
            }
            else
            {
                await DisplayAlert("❌ Error", "Failed to delete writer", "OK");
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"OnDeleteClicked error: {ex.Message}");
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }

    // ----------------------------------------------------------
    //  Delete selected
    // ----------------------------------------------------------
    private async void OnDeleteSelectedClicked(object? sender, EventArgs e)
    {
        // An empty selection stops here with a message and no database call.
        if (SelectedWriters.Count == 0)
        {
            await DisplayAlert("Info", "No writers selected", "OK");
            return;
        }

        // The prompt gives the selection size, which can include writers hidden by the current
        // search.
        bool confirm = await DisplayAlert(
            "Delete All",
            $"Delete {SelectedWriters.Count} writer(s)?",
            "Yes", "No");

        if (!confirm)
            return;

        try
        {
            // The loop works on a fixed copy of the selection, because the awaits inside it let
            // other handlers run.
            var writersToDelete = SelectedWriters.ToList();
            int deletedCount = 0;

            foreach (var writer in writersToDelete)
            {
                // The row is looked up in the snapshot, so one hidden by the search goes too, and it
                // is taken off the screen and the snapshot only when its database delete affected
                // rows. deletedCount counts the same deletes. For example, with 3 selected and one
                // returning 0, the message reads "2 writer(s) deleted" and that one row stays.
                int result = await _dbService!.DeleteWriterAsync(writer);
                var item = _allLabFabricants.FirstOrDefault(x => x.Writer == writer);

                if (item != null && result > 0)
                {
                    LabFabricants.Remove(item);
                    _allLabFabricants.Remove(item);
                }

                if (result > 0)
                    deletedCount++;
            }

            // The selection is emptied even for writers whose delete returned 0. Their rows stay
            // in the list, unchecked in the selection but still marked on their items.
            SelectedWriters.Clear();
            LblTitle.Text = $"Writers ({LabFabricants.Count})";
            LblCount.Text = $"{LabFabricants.Count} writers";
            LblSelectedCount.Text = "0 selected";

            // The message reports only deletes that affected rows, not the number selected.
            await DisplayAlert("✓ Success", $"{deletedCount} writer(s) deleted", "OK");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"OnDeleteSelectedClicked error: {ex.Message}");
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }

    // ----------------------------------------------------------
    //  Contact writer
    // ----------------------------------------------------------
    private void OnContactClicked(object? sender, EventArgs e)
    {
        if (sender is not Button btn || btn.BindingContext is not WriterDisplayItem item)
            return;

        // A null email is treated like an empty one.
        string targetEmail = item.Email ?? "";

        // A missing or blank email shows an error and no navigation happens.
        if (string.IsNullOrWhiteSpace(targetEmail))
        {
            _ = DisplayAlert("Error", "Writer email not available", "OK");
            return;
        }

        // Opens the mail page by its route name and passes the email under the key "Target_id".
        // The call is not awaited, so this handler returns before navigation ends.
        _ = Shell.Current.GoToAsync(
            nameof(MailComposePage),
            new Dictionary<string, object?>
            {
                ["Target_id"] = targetEmail
            });
    }
}
