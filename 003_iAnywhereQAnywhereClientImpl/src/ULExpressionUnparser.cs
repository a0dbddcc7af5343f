/*
 * Specializes the unparser for the UltraLite store by rewriting identifiers, booleans and dotted
 * references into SQL over the local message tables. Reserved ias_ names become column expressions
 * or fixed integers. Any other name becomes a subquery that looks the property up by name, and
 * each such name is also recorded in propRefs for GetPropRefs. The generated text refers to the
 * aliases dr, sdr and mr, so the query that embeds it must define those aliases.
 */
using System;
using System.Text;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class ULExpressionUnparser : ExpressionUnparser
	{
		public ULExpressionUnparser()
		{
		}

		/// <summary>
		/// Compares against lowercase names because IdentifierNode.Value is lowercased. Reserved
		/// names are checked before the kind, so an identifier named ias_status maps to dr.status
		/// whatever its kind.
		/// </summary>
		protected override void Unparseb(IdentifierNode node)
		{
			if( node.Value.Equals("ias_address") ) {
				_buf.Append("substring( dr.address, 2)");
			}else if( node.Value.Equals("ias_originator") ) {
				_buf.Append("dr.originator");
			}else if( node.Value.Equals("ias_status") ) {
				_buf.Append("dr.status");
			}else if( node.Value.Equals("ias_uploaded") ) {
				_buf.Append("sdr.SyncStatus");
			}else if( node.Value.Equals("ias_transmissionstatus") ) {
				_buf.Append("sdr.SyncStatus");
			}else if( node.Value.Equals("ias_statustime") ) {
				_buf.Append("dr.statustime");
			}else if( node.Value.Equals("ias_expires") ) {
				_buf.Append("dr.expires");
			}else if( node.Value.Equals("ias_priority") ) {
				_buf.Append("dr.priority");
			}else if( node.Value.Equals("ias_kind") ) {
				// Masks with 0x0f, so only the low four bits of the kind column take part in the
				// comparison.
				_buf.Append("dr.kind & " + 0x0f);
			}else if( node.Value.Equals("ias_content") ) {
				_buf.Append("mr.content");
			}else if( node.Value.Equals("ias_contentsize") ) {
				_buf.Append("dr.contentsize");
			}else if( node.Value.Equals("ias_currenttime") ) {
				_buf.Append("current time");
			}else if( node.Value.Equals("ias_currentdate") ) {
				_buf.Append("current date");
			}else if( node.Value.Equals("ias_currenttimestamp") ) {
				_buf.Append("current timestamp");
			}else if( node.Value.Equals("ias_currentdayofweek") ) {
				_buf.Append("dayname( current date )");
			}else if( node.Value.Equals("ias_currentdayofmonth") ) {
				_buf.Append("datepart( day, current date )");
			}else if( node.Value.Equals("ias_currentmonth") ) {
				_buf.Append("datepart( month, current date )");
			}else if( node.Value.Equals("ias_currentyear") ) {
				// State names map to fixed integers, with alternate spellings sharing a value,
				// e.g. ias_cancelledstate and ias_canceledstate both become 40.
				_buf.Append("datepart( year, current date )");
			}else if( node.Value.Equals("ias_pendingstate") ) {
				_buf.Append("1");
			}else if( node.Value.Equals("ias_receivingstate") ) {
				_buf.Append("10");
			}else if( node.Value.Equals("ias_finalstate") ) {
				_buf.Append("20");
			}else if( node.Value.Equals("ias_expiredstate") ) {
				_buf.Append("30");
			}else if( node.Value.Equals("ias_cancelledstate") ) {
				_buf.Append("40");
			}else if( node.Value.Equals("ias_canceledstate") ) {
				_buf.Append("40");
			}else if( node.Value.Equals("ias_unreceivablestate") ) {
				_buf.Append("50");
			}else if( node.Value.Equals("ias_receivedstate") ) {
				_buf.Append("60");
			}else if( node.Value.Equals("ias_untransmitted") ) {
				_buf.Append("0");
			}else if( node.Value.Equals("ias_transmitted") ) {
				_buf.Append("1");
			}else if( node.Value.Equals("ias_do_not_transmit") ) {
				_buf.Append("2");
			}else if( node.Value.Equals("ias_donottransmit") ) {
				_buf.Append("2");
			}else if( node.Value.Equals("ias_transmiting") ) {
				_buf.Append("3");
			}else if( node.Value.Equals("ias_text_content") ) {
				_buf.Append("2");
			}else if( node.Value.Equals("ias_textcontent") ) {
				_buf.Append("2");
			}else if( node.Value.Equals("ias_binarycontent") ) {
				_buf.Append("1");
			}else if( node.Value.Equals("ias_binary_content") ) {
				// Any name not reserved above is treated as a property and looked up according to
				// the identifier's kind.
				_buf.Append("1");
			}else if( node.Kind == IdentifierKind.StoreIdentifier ) {
				AppendGetStoreProp( node.Value, _buf );
			}else if( node.Kind == IdentifierKind.MessageIdentifier ) {
				AppendGetMessageProp( node.Value, _buf );
			}else {
				AppendGetAnyProp( node.Value, _buf );
			}
		}

		/// <summary>
		/// Builds a CASE expression that tries three sources in order: the message's own property
		/// row matched on dr.msgid, then a global property with client 'c', then the global
		/// property with client 'd'. When none exists, the last scalar subquery gives NULL.
		/// </summary>
		private void AppendGetAnyProp( string propName, StringBuilder buf )
		{
			// Doubles single quotes so the name forms a valid SQL string literal, e.g. o'k is
			// written as 'o''k'.
			string quotedName = propName.Replace("'", "''");
			buf.Append("case when exists( select 1 from ");
			buf.Append("ml_qa_user_group.ml_qa_repository_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("dr");
			buf.Append(".msgid = t100.msgid and t100.name = '");
			buf.Append(quotedName);
			buf.Append("') then ");
			buf.Append("(select ");
			buf.Append("t100.value");
			buf.Append(" from ");
			buf.Append("ml_qa_user_group.ml_qa_repository_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("dr");
			buf.Append(".msgid = t100.msgid and t100.name = '" + quotedName + "'");
			buf.Append(") when exists(select 1 from ");
			buf.Append("ml_qa_user_group.ml_qa_global_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("t100.name = '");
			buf.Append(quotedName);
			buf.Append("' and t100.client='c') then ");
			buf.Append("(select ");
			buf.Append("t100.value");
			buf.Append(" from ");
			buf.Append("ml_qa_user_group.ml_qa_global_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("t100.name = '");
			buf.Append(quotedName);
			buf.Append("' and t100.client='c' ");
			buf.Append(") else ");
			buf.Append("(select ");
			buf.Append("t100.value");
			buf.Append(" from ");
			buf.Append("ml_qa_user_group.ml_qa_global_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("t100.name = '");
			buf.Append(quotedName);
			buf.Append("' and t100.client='d' ");
			buf.Append(") end ");
			// Records the unquoted name only once, however often the rule uses it.
			if( ! propRefs.Contains(propName) )	propRefs.Add(propName);
		}

		/// <summary>
		/// Works like AppendGetAnyProp without the message-level lookup: a global property with
		/// client 'c' is preferred over one with client 'd'.
		/// </summary>
		private void AppendGetStoreProp( string propName, StringBuilder buf )
		{
			string quotedName = propName.Replace("'", "''");
			buf.Append("case when exists(select 1 from ");
			buf.Append("ml_qa_user_group.ml_qa_global_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("t100.name = '");
			buf.Append(quotedName);
			buf.Append("' and t100.client='c') then ");
			buf.Append("(select ");
			buf.Append("t100.value");
			buf.Append(" from ");
			buf.Append("ml_qa_user_group.ml_qa_global_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("t100.name = '");
			buf.Append(quotedName);
			buf.Append("' and t100.client='c' ");
			buf.Append(") else ");
			buf.Append("(select ");
			buf.Append("t100.value");
			buf.Append(" from ");
			buf.Append("ml_qa_user_group.ml_qa_global_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("t100.name = '");
			buf.Append(quotedName);
			buf.Append("' and t100.client='d' ");
			buf.Append(") end ");
			if( ! propRefs.Contains(propName) )	propRefs.Add(propName);
		}

		/// <summary>
		/// Reads only the message's own property; with no matching row the subquery gives NULL.
		/// </summary>
		private void AppendGetMessageProp( string propName, StringBuilder buf )
		{
			string quotedName = propName.Replace("'", "''");
			buf.Append("(select ");
			buf.Append("t100.value");
			buf.Append(" from ");
			buf.Append("ml_qa_user_group.ml_qa_repository_props_client_nosync");
			buf.Append(" t100 where ");
			buf.Append("dr");
			buf.Append(".msgid = t100.msgid and t100.name = '" + quotedName + "')");
			if( ! propRefs.Contains(propName) )	propRefs.Add(propName);
		}

		/// <summary>
		/// Booleans are written as 1 and 0 instead of TRUE and FALSE; every other kind uses the
		/// base text.
		/// </summary>
		protected override void Unparseb(LiteralNode node)
		{
			switch(node.Kind) {
			case LiteralKind.DoubleType:
			case LiteralKind.LongType:
			case LiteralKind.NumericType:
			case LiteralKind.StringType:
			case LiteralKind.TypeType:
				base.Unparseb(node);
				break;
			case LiteralKind.FalseType:
				_buf.Append("0");
				break;
			case LiteralKind.TrueType:
				_buf.Append("1");
				break;
			}


		}

		/// <summary>
		/// A dotted reference whose left part is a plain identifier becomes one property named
		/// left.right, e.g. a.b looks up the property "a.b". Any other left part is dropped and
		/// only the right name is looked up. Both cases use the any-property lookup whatever the
		/// identifier kind.
		/// </summary>
		protected override void Unparseb(RefNode node)
		{
			IdentifierNode rnode = (IdentifierNode)node.RNode;
			if( node.LNode.Type == NodeType.IdentifierType ) {
				IdentifierNode lnode = (IdentifierNode)node.LNode;
				AppendGetAnyProp( lnode.Value + "." + rnode.Value, _buf );
			}else {
				AppendGetAnyProp( rnode.Value, _buf );
			}

		}
	}
}
