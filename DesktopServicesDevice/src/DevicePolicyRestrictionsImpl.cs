/*
 * Reads three device policy flags from an XML document once, at construction. A CorpLiable element
 * under PolicyRestrictions marks the device corporate-liable and supplies the Policy children.
 * Only when no CorpLiable element exists does an enterprise-named Perimeter supply them, and
 * corporate liability then stays false. Two policy ids are recognised, and each sets its flag to
 * whether the value attribute is exactly "1".
 */
using System;
using System.Xml;
using CalneVio.Services.Device;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device.HttpControlChannel;

internal class DevicePolicyRestrictionsImpl : IDevicePolicyRestrictions {
 private bool m_isCorpLiable;
 private bool m_isBackupRestoreBlocked;
 private bool m_isComputerAccessBlocked;

 public virtual bool IsCorpLiable { get { return m_isCorpLiable; } }
 public virtual bool IsBackupRestoreBlocked { get { return m_isBackupRestoreBlocked; } }
 public virtual bool IsComputerAccessBlocked { get { return m_isComputerAccessBlocked; } }

 /// <summary>
 /// All flags stay false when the relevant nodes are absent.
 /// </summary>
 public DevicePolicyRestrictionsImpl( XmlDocument xmldoc ) {
  m_isCorpLiable = false;
  m_isBackupRestoreBlocked = false;
  m_isComputerAccessBlocked = false;

  // The leading // finds PolicyRestrictions anywhere in the document, and SelectSingleNode takes
  // the first match.
  string policyListPath = "//" + "PolicyRestrictions" + "/";
  XmlNode corpLiableNode = xmldoc.SelectSingleNode( policyListPath + "CorpLiable" );

  if( corpLiableNode != null ) {
   m_isCorpLiable = true;

   // The ./Policy path picks only direct children of CorpLiable.
   XmlNodeList policyNodes = corpLiableNode.SelectNodes( "./" + "Policy" );
   if( policyNodes != null ) {
    for( int index = 0; index < policyNodes.Count; ++index ) {
     XmlNode currentPolicyNode = policyNodes.Item( index );
     String id = WebResultParser.GetAttributeStringFromElement( currentPolicyNode, "id" );
     // Example: a value of "true" or "0" gives false; only "1" blocks.
     bool blocked = WebResultParser.GetAttributeStringFromElement( currentPolicyNode, "value" ) == "1";
     // Unknown ids are ignored, and if an id repeats, the last one wins.
     if( id == "policy_block_backup_and_restore" ) {
      m_isBackupRestoreBlocked = blocked;
     } else if( id == "policy_block_computer_access_to_device" ) {
      m_isComputerAccessBlocked = blocked;
     }
    }
   }
  } else {
   XmlNode perimeterNode = xmldoc.SelectSingleNode( policyListPath + "Perimeter" );
   // Only the first Perimeter element is checked, so an enterprise perimeter listed after another
   // one is not seen.
   if( perimeterNode != null && WebResultParser.GetAttributeStringFromElement( perimeterNode, "name" ) ==
    "enterprise" ) {
    XmlNodeList policyNodes = perimeterNode.SelectNodes( "./" + "Policy" );
    if( policyNodes != null ) {
     for( int index = 0; index < policyNodes.Count; ++index ) {
      XmlNode currentPolicyNode = policyNodes.Item( index );
      String id = WebResultParser.GetAttributeStringFromElement( currentPolicyNode, "id" );
      bool blocked = WebResultParser.GetAttributeStringFromElement( currentPolicyNode, "value" ) == "1";
       if( id == "policy_block_backup_and_restore" ) {
       m_isBackupRestoreBlocked = blocked;
      } else if( id == "policy_block_computer_access_to_device" ) {
       m_isComputerAccessBlocked = blocked;
      }
     }
    }
   }
  }
 }
}
