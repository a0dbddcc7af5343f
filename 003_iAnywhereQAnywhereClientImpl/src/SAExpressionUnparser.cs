/*
 * Turns a parsed message selector into SQL text for the local database by overriding the
 * identifier, literal and reference hooks of ExpressionUnparser, each of which appends to the
 * inherited _buf. Reserved ias_ names become column names, date and time expressions or integer
 * constants. Any other name becomes a call to a ml_qa_user_group function that fetches a message
 * or store property for the message row with correlation name mv. Every such property name is
 * recorded once in the inherited propRefs collection, and names are embedded as SQL string
 * literals with single quotes doubled.
 */
using System;
using System.Text;

namespace iAnywhere.QAnywhere.ClientImpl
{

	/// <summary>
	/// This class unparses a simple AST into a SQL expression.
	/// </summary>
	/// <remarks>
	/// This unparser takes a select filter expression and modifies it to use the stored
	/// procedures that fetch an individual component of a message object which was declared opaque to the database server.
	/// </remarks>
	/// <seealso cref="ExpressionUnparser"/>
	internal class SAExpressionUnparser : ExpressionUnparser
	{
		/// <summary>
		/// Construct an unparser.
		/// </summary>
		/// <seealso cref="ExpressionUnparser"/>
		public SAExpressionUnparser():base()
		{
		}

		/// <summary>
		/// The unparser method of an identifier node.
		/// </summary>
		/// <remarks>
		/// This method translates an identifier (property name that doesn't have a prefix) to a database server SQL stored procedure calls
		/// that fetch an individual prop.
		/// </remarks>
		/// <param name="node"></param>
		/// <seealso cref="ExpressionNode"/>
		override protected void Unparseb(IdentifierNode node)
		{
			// Add mapping for correlation name between message properties and AS column names
			if (node.Value.Equals("ias_address"))
			{
				// Address is read from its second character onward, since SQL substring positions
				// start at 1; this is the same first-character strip that
				// Utility.FromCanonicalAddress applies in C#.
				_buf.Append("substring( Address, 2)");
			}
			else if (node.Value.Equals("ias_originator"))
			{
				_buf.Append("Originator");
			}
			else if(node.Value.Equals("ias_status"))
			{
				_buf.Append("Status");
			}
			else if (node.Value.Equals("ias_uploaded"))
			{
				_buf.Append("SyncStatus");
			}
			else if(node.Value.Equals("ias_transmissionstatus"))
			{
				// ias_uploaded and ias_transmissionstatus both read SyncStatus, so either compares
				// against the transmission-status constants below.
				_buf.Append("SyncStatus");
			}
			else if(node.Value.Equals("ias_statustime"))
			{
				_buf.Append("StatusTime");
			}
			else if(node.Value.Equals("ias_expires"))
			{
				_buf.Append("Expires");
			}
			else if(node.Value.Equals("ias_priority"))
			{
				_buf.Append("Priority");
			}
			else if(node.Value.Equals("ias_kind"))
			{
				// Only the low four bits of Kind take part; a stored Kind of 19 yields 19 & 15 =
				// 3.
				_buf.Append("Kind & ");
				_buf.Append(15);
			}
			else if(node.Value.Equals("ias_content"))
			{
				_buf.Append("Content");			
			}
			else if(node.Value.Equals("ias_contentsize"))
			{
				_buf.Append("ContentSize");
			}	
			else if(node.Value.Equals("ias_currenttime")) 
			{
				// Current time
				_buf.Append("current time");
			}
			else if(node.Value.Equals("ias_currentdate"))
			{
				// Current date
				_buf.Append("current date");
			}
			else if(node.Value.Equals("ias_currenttimestamp"))
			{
				// Current timestamp
				_buf.Append("current timestamp");
			}
			else if(node.Value.Equals("ias_currentdayofweek"))
			{
				// Day, month and year parts are computed by the database when the query runs.
				_buf.Append("dayname( current date )");
			}
			else if(node.Value.Equals("ias_currentdayofmonth"))
			{
				_buf.Append("datepart( day, current date )");
			}
			else if(node.Value.Equals("ias_currentmonth"))
			{
				_buf.Append("datepart( month, current date )");
			}
			else if(node.Value.Equals("ias_currentyear"))
			{
				_buf.Append("datepart( year, current date )");					
			}

			// State
			else if(node.Value.Equals("ias_pendingstate"))
			{
				// State names become bare integer literals, so a selector such as ias_status =
				// ias_receivedstate unparses to Status = 60.
				_buf.Append("1");
			}
			else if(node.Value.Equals("ias_receivingstate"))
			{
				_buf.Append("10");
			}
			else if(node.Value.Equals("ias_finalstate"))
			{
				_buf.Append("20");
			}
			else if(node.Value.Equals("ias_expiredstate"))
			{
				_buf.Append("30");
			}
			else if(node.Value.Equals("ias_cancelledstate"))
			{
				_buf.Append("40");
			}
			else if(node.Value.Equals("ias_canceledstate"))
			{
				_buf.Append("40");
			}
			else if(node.Value.Equals("ias_unreceivablestate"))
			{
				_buf.Append("50");
			}
			else if(node.Value.Equals("ias_receivedstate"))
			{
				_buf.Append("60");
			}

			// Transmission status
			else if(node.Value.Equals("ias_untransmitted"))
			{
				// Transmission-status names likewise become integers for comparison with
				// SyncStatus; the spellings with and without underscores give the same value.
				_buf.Append("0");
			}
			else if(node.Value.Equals("ias_transmitted"))
			{
				_buf.Append("1");
			}
			else if(node.Value.Equals("ias_do_not_transmit"))
			{
				_buf.Append("2");
			}
			else if(node.Value.Equals("ias_donottransmit"))
			{
				_buf.Append("2");
			}
			else if(node.Value.Equals("ias_transmiting"))
			{
				_buf.Append("3");
			}

			// Content-type and Content-transfer-encoding
			else if(node.Value.Equals("ias_text_content"))
			{
				// Content-type names map to 2 for text and 1 for binary, and each is accepted with
				// or without the underscore.
				_buf.Append("2");
			}
			else if(node.Value.Equals("ias_textcontent"))
			{
				_buf.Append("2");
			}
			else if(node.Value.Equals("ias_binarycontent"))
			{
				_buf.Append("1");
			}
			else if(node.Value.Equals("ias_binary_content")) 
			{
				_buf.Append("1");
			}
			else if(node.Kind == IdentifierKind.StoreIdentifier)
			{
				// Unparse property expressed as store.(name)
				AppendGetStoreProp(node.Value, _buf);
			}
			else if(node.Kind == IdentifierKind.MessageIdentifier)
			{
				// Unparse property expressed as message.(name)
				AppendGetMessageProp(node.Value, _buf);
			}
			else 
			{
				// Unparse property as a possible message property, then a possible store property if message property is NULL
				AppendGetAnyProp(node.Value, _buf);
			}
		}
		/// <summary>
		/// Emits ml_qa_user_group.ml_qa_get_msg_prop( mv.msgid, 'name' ), which only resolves
		/// inside SQL that defines the correlation name mv; a name such as it's is written as
		/// 'it''s' so the literal stays closed.
		/// </summary>
		private void AppendGetMessageProp(string propName, StringBuilder buf)
		{
			// Append schema
			buf.Append("ml_qa_user_group."); 
			// Append function which satisfies this message property
			buf.Append("ml_qa_get_msg_prop( ");
			// Append arguments
			buf.Append("mv");
			buf.Append(".msgid, '");
			buf.Append(propName.Replace("'", "''") + "' )");
			// Record whether a Message prop was referenced
			if(!propRefs.Contains(propName))
			{
				// Each distinct name is added once, so a property used twice in one selector
				// leaves a single entry.
				propRefs.Add(propName);
			}
		}
		/// <summary>
		/// Splits at the first dot only: app.color.x gives app 'app' and name 'color.x' for
		/// ml_qa_get_object_prop. A name without a dot goes whole to ml_qa_get_global_property, and
		/// the full name is what gets recorded.
		/// </summary>
		private void AppendGetStoreProp(string propName, StringBuilder buf)
		{
			// See if qualified only by Store
			string app = null;
			string name = null;
			if(propName.IndexOf('.') != -1)
			{
				// Extract form
				app = propName.Substring(0, propName.IndexOf('.'));
				name = propName.Substring(propName.IndexOf('.')+1);
			}
			if(app == null)
			{
				// Not qualified: global property
				// Append schema
				buf.Append("ml_qa_user_group.");
				// Append function which satisfies this store property
				buf.Append(" ml_qa_get_global_property('" );
				buf.Append(propName.Replace("'", "''"));
				buf.Append("' ) ");
			}
			else 
			{
				// Assume fully qualified
				// Append schema
				buf.Append("ml_qa_user_group.");
				// Append function which satisfies this store property
				buf.Append("ml_qa_get_object_prop");
				buf.Append( "('");
				buf.Append(app.Replace("'", "''"));
				buf.Append("','");
				buf.Append(name.Replace("'", "''"));
				buf.Append("' ) ");
			}
			if(!propRefs.Contains(propName))
			{
				propRefs.Add(propName);
			}
		}
		/// <summary>
		/// Builds a CASE that prefers a message property and falls back to a store property. For
		/// color the text is roughly: case when exists( select 1 from ...props_client t100 where
		/// mv.msgid = t100.msgid and t100.name = 'color' ) then ( ...ml_qa_get_prop( mv.msgid,
		/// 'color' ) ) else ( ...ml_qa_get_global_property('color') ) end.
		/// </summary>
		private void AppendGetAnyProp(string propName, StringBuilder buf)
		{
			// All kinds of properties
			// See if qualified
			string app = null;
			string name = null;
			if(propName.IndexOf('.') != -1)
			{
				// Extract form
				app = propName.Substring(0, propName.IndexOf('.'));
				name = propName.Substring(propName.IndexOf('.')+1);
			}
			// Check if Message. If not check if Store
			buf.Append("case when exists( select 1 from ");
			buf.Append("ml_qa_user_group.ml_qa_repository_props_client");
			buf.Append(" t100 where ");
			buf.Append("mv");
			buf.Append(".msgid = t100.msgid and t100.name = '" );
			buf.Append(propName.Replace("'", "''"));
			buf.Append("' ) then ( " );
			// Append schema
			buf.Append("ml_qa_user_group.");
			// Append function which satisfies this message property
			buf.Append("ml_qa_get_prop( ");
			// Append arguments
			buf.Append("mv");
			buf.Append(".msgid, '");
			buf.Append(propName.Replace("'", "''") + "' )");
			// Else fall through to store
			buf.Append(" ) else ( ");
			if(app == null)
			{
				// Not qualified: global property
				// Append schema
				buf.Append("ml_qa_user_group.");
				// Append function which satisfies this store property
				buf.Append(" ml_qa_get_global_property('" );
				buf.Append(propName.Replace("'", "''"));
				buf.Append("' ) ");
			}
			else 
			{
				// Assume fully qualified
				// Append schema
				buf.Append("ml_qa_user_group.");
				// Append function which satisfies this store property
				buf.Append("ml_qa_get_object_prop");
				buf.Append( "('");
				buf.Append(app.Replace("'", "''"));
				buf.Append("','");
				buf.Append(name.Replace("'", "''"));
				buf.Append("' ) ");
			}
			buf.Append(") end ");
			// Record whether a Message prop was referenced
			if(!propRefs.Contains(propName))
			{
				propRefs.Add(propName);
			}
		}

		/// <summary>
		/// The unparser method of a literal node.
		/// </summary>
		/// <remarks>
		/// This method handles the true/false literals that aren't by default supported by Server.
		/// </remarks>
		/// <param name="node"></param>
		/// <seealso cref="ExpressionNode"/>
		override protected void	Unparseb(LiteralNode node) 
		{
			// Only the two boolean kinds are rewritten, as the integers 1 and 0. The other listed
			// kinds keep the base formatting, and a kind not listed appends nothing.
			switch(node.Kind) 
			{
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
		/// The unparser method of a reference node.
		/// </summary>
		/// <remarks>
		/// A reference node is a postfix expression that involves the '.' operator.
		/// This is used to reference a property in a question qualified by a correlation name or form name.
		/// This method handles the translation of this postfix '.' expression to Server SQL.
		/// </remarks>
		/// <param name="node"></param>
		/// <seealso cref="ExpressionNode"/>
		override protected void Unparseb(RefNode node) 
		{
			// Just evaluate the second one as a identifier
			IdentifierNode rightNode = (IdentifierNode)node.RNode;
			// The right side must be an IdentifierNode or the cast above throws. With an
			// identifier on the left, form.prop is rebuilt as the string form.prop, so the store
			// branch calls ml_qa_get_object_prop('form','prop'). Any other left side is dropped,
			// and the unqualified name falls back to a global property.
			if(node.LNode.Type == NodeType.IdentifierType)
			{
				// This is a correlated reference
				IdentifierNode leftNode = (IdentifierNode)node.LNode;
				AppendGetAnyProp(leftNode.Value + "." + rightNode.Value, _buf);
			}
			else 
			{
				// This is a store property
				AppendGetAnyProp(rightNode.Value, _buf);
			}
		}
	}
}
