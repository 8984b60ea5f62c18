/*
 * Validates the backup options sheet while the user types. Each change to either password box or
 * to the file-name box recomputes bits in the view model's BackupOptionsValidate flags and then
 * calls UpdateErrorMessage so the shown error follows. The password checks and the file-name
 * checks use separate bits, so each handler sets or clears only its own bits and leaves the other
 * results in place. Built with the parameterless constructor, ViewModel stays null and every
 * handler does nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Shapes;
using CalneVio.BackupRestore.ViewModel;
using System.IO;

namespace CalneVio.BackupRestore.View
{
  /// <summary>
  /// Interaction logic for BackupOptionsSheetView.xaml
  /// </summary>
  public partial class BackupOptionsSheetView : System.Windows.Controls.UserControl
  {
    private BackupOptionsSheetViewModel ViewModel
    {
      get;
      set;
    }

    public BackupOptionsSheetView()
    {
      InitializeComponent();
    }

    public BackupOptionsSheetView( BackupOptionsSheetViewModel viewModel )
    {
      InitializeComponent();
      ViewModel = viewModel;
      DataContext = ViewModel;
    }

    private void password_confirm_PasswordChanged( object sender, RoutedEventArgs e )
    {
      password_Compare();
    }

    private void password_PasswordChanged( object sender, RoutedEventArgs e )
    {
      password_Compare();
    }

    /// <summary>
    /// With both boxes empty this sets NO_PASSWORD. With equal contents it clears both password
    /// bits. Any other case, including one box empty, sets PASSWORD_NOT_MATCH and leaves
    /// NO_PASSWORD as it was.
    /// </summary>
    private void password_Compare()
    {
      if( ViewModel != null )
      {
        if( password.SecurePassword.Length == 0 && password_confirm.SecurePassword.Length == 0 )
        {
          ViewModel.Validate |= BackupOptionsValidate.NO_PASSWORD;
        }
        else if( BackupOptionsViewModel.SecureStringsEqual( password.SecurePassword, password_confirm.SecurePassword ) )
        {
          // This clears only the password flags, leaving the file-name flags,
          // including the illegal-character bit, as they are.
          ViewModel.Validate &= ~( BackupOptionsValidate.NO_PASSWORD | BackupOptionsValidate.PASSWORD_NOT_MATCH );
        }
        else
        {
          ViewModel.Validate |= BackupOptionsValidate.PASSWORD_NOT_MATCH;
        }
        ViewModel.UpdateErrorMessage();
      }
    }

    private void TextBox_TextChanged( object sender, TextChangedEventArgs e )
    {
      if( ViewModel != null )
      {
        // IsFileNameInvalid is reset here and set again by either failing check, so it ends true
        // when the name is empty or holds a character from the platform's invalid set, for example
        // "a:b".
        ViewModel.IsFileNameInvalid = false;
        if( String.IsNullOrEmpty( filename.Text ) )
        {
          ViewModel.IsFileNameInvalid = true;
          ViewModel.Validate |= BackupOptionsValidate.FILENAME_NOT_EXISTED;
        }
        else
        {
          ViewModel.Validate &= ~BackupOptionsValidate.FILENAME_NOT_EXISTED;
        }

        bool contains = false;
        char[] forbiddenCharacters = System.IO.Path.GetInvalidFileNameChars();

        foreach( char c in forbiddenCharacters )
        {
          if( filename.Text.Contains( c ) )
          {
            contains = true;
          }
        }

        if( contains )
        {
          ViewModel.IsFileNameInvalid = true;
          ViewModel.Validate |= BackupOptionsValidate.CONTAINS_ILLEGAL_CHAR;
        }
        else
        {
          ViewModel.Validate &= ~BackupOptionsValidate.CONTAINS_ILLEGAL_CHAR;
        }
        ViewModel.UpdateErrorMessage();
      }
    }
  }
}
