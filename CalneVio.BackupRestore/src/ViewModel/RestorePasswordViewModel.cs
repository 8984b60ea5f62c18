/*
 * Runs a modal password prompt. ShowView creates a RestorePasswordView bound to this model,
 * focuses its password box and blocks until the dialog closes. OkCommand runs OkExecute, which
 * copies the box's SecurePassword into Password, where it is made read-only on assignment, and
 * then sets DialogResult to true and closes the window. _view is set only while ShowView runs.
 * MessageDescription chooses the prompt text from the RestorePasswordType given to the
 * constructor.
 */
using CalneVio.Common.ViewModel;
using CalneVio.BackupRestore.View;
using System.Windows;
using System.Security;

namespace CalneVio.BackupRestore.ViewModel
{
  public class RestorePasswordViewModel : ViewModelBase
  {
    private RestorePasswordType _type;

    private RestorePasswordView _view;

    private SecureString _password;

    public Common.CommandBase OkCommand { get; private set; }

    public RestorePasswordViewModel( RestorePasswordType type )
    {
      _type = type;
      OkCommand = new Common.CommandBase( p => OkExecute() );
    }

    public SecureString Password
    {
      get
      {
        return _password;
      }
      set
      {
        _password = value;
        _password.MakeReadOnly();
      }
    }

    public string MessageDescription
    {
      get
      {
        if( _type == RestorePasswordType.Backup ) return Resources.Language.RestoreEncryptionPasswordRestoreContent;
        return Resources.Language.RestoreEncryptionPasswordShowContent;
      }
    }

    internal void OkExecute()
    {
      Password = _view.password.SecurePassword;
      _view.DialogResult = true;
      _view.Close();
    }

    public bool ShowView( Window owner )
    {
      bool returnValue = true;
      _view = new RestorePasswordView( this );
      _view.Owner = owner;
      _view.password.Focus();
      _view.ShowDialog();
      // DialogResult is a nullable bool, so only an explicit false gives false here, while null
      // still returns true.
      if( _view.DialogResult == false ) returnValue = false;
      _view = null;
      return returnValue;
    }

  }
}
