/*
 * Copies a stream into a newly recreated file in 32 KB blocks and passes each block to an optional
 * progress sink, which can cancel the copy by returning false. The file is opened in the
 * constructor and closed by Dispose. The chunk-based Write overload always returns false.
 */
using System;
using System.IO;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using CalneVio.Services.Device;

public class LogFilesyWriter : ITorroraTabletOutputStm, IDisposable {
 private FileStream m_filestream;
 private ITorroraTabletOutputStm m_progress;

 public LogFilesyWriter( string logfile_name, ITorroraTabletOutputStm progress ) {
  // Deleting first makes each writer start from an empty file.
  if( File.Exists( logfile_name ) ) {
   File.Delete( logfile_name );
  }
  m_filestream = File.Create( logfile_name );
  m_progress = progress;
 }

 private void CloseLogFile() {
  FileStream fileStream = m_filestream;
  if( fileStream != null ) {
   fileStream.Close();
  }
 }

 public virtual bool Write( Stream s, long fileSize ) {
  LogService.Logger.DebugFormat( "[LogFilesyWriter::Write:] ENTERING BBBackup::Write", new object[ 0 ] );

  if( m_filestream == null ) {
   LogService.Logger.ErrorFormat( "[LogFilesyWriter::Write] Invalid log file stream.", new object[ 0 ] );
   return false;
  }

  byte[] buffer = new byte[ 32768 ];
  // The loop ends when Read returns 0; for example, 70000 bytes arrive as blocks of 32768, 32768
  // and 4464.
  for( int bytesRead = s.Read( buffer, 0, 32768 ); bytesRead > 0; bytesRead = s.Read( buffer, 0, 32768 ) ) {
   m_filestream.Write( buffer, 0, bytesRead );
   if( m_progress != null &&
     !m_progress.Write( buffer, bytesRead, fileSize ) ) {
    // A cancelled copy leaves the bytes written so far in the file.
    return false;
   }
  }
  return true;
 }

 public virtual bool Write( byte[] chunk, int chunkSize, long streamSize ) {
  return false;
 }

 protected virtual void Dispose( bool disposing ) {
  if(disposing) {
   FileStream fileStream = m_filestream;
   if(fileStream!=null) {
    fileStream.Close();
   }
  }
 }

 public void Dispose() {
  Dispose(true);
  GC.SuppressFinalize(this);
 }
}
