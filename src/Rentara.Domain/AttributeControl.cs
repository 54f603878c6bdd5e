/*
 * Binds an attribute id and label to a web control and the name of one of that control's
 * properties. Value reads and writes that property through reflection on the control's runtime
 * type. Writes convert the value to the property's type, and data-bound controls are rebound
 * afterwards. AttributeControlList finds an entry by attribute id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Rentara.Domain
{
	[Serializable]
	public class AttributeControl
	{
		int m_attributeId;
		public int AttributeId
		{
			get { return m_attributeId;}
			set { m_attributeId = value;}
		}	

		string m_attributeLabel;
		public string AttributeLabel
		{
			get { return m_attributeLabel;}
			set { m_attributeLabel = value;}
		}

		string m_valueProperty;
		public string ValueProperty
		{
			get { return m_valueProperty;}
			set { m_valueProperty = value;}
		}

		WebControl m_control;
		public WebControl Control
		{
			get { return m_control;}
			set { m_control = value;}
		}

		public object Value
		{
			get
			{
				object returnValue = null;
				try
				{
					// If the control is unset, the property is not found or the read throws, the
					// catch leaves returnValue null.
					PropertyInfo propInfo = m_control.GetType().GetProperty(m_valueProperty);
					returnValue = propInfo.GetValue(m_control, null);
				}
				catch{}

				return returnValue;
			}
			set
			{
				try
				{
					PropertyInfo propInfo = m_control.GetType().GetProperty(m_valueProperty);

					// For data-bound controls, if conversion or assignment fails, the raw value is
					// assigned instead; the control is rebound in both cases.
					if(m_control is DataBoundControl)
					{
						try
						{
							propInfo.SetValue(m_control, Convert.ChangeType(value, propInfo.PropertyType), null);
							
							
							m_control.DataBind();
						}
						catch
						{
							propInfo.SetValue(m_control, value, null);
							m_control.DataBind();
						}
					}
					else
						propInfo.SetValue(m_control, Convert.ChangeType(value, propInfo.PropertyType), null);
				}
				catch
				{
				}
			}
		}

		
		
	}

	[Serializable]
	public class AttributeControlList : List<AttributeControl>
	{
		public AttributeControl GetAttribute(int attributeId)
		{
			AttributeControl returnValue = null;
			// The first entry with a matching id is returned, so later duplicates are never
			// reached; null if none matches.
			foreach (AttributeControl ac in this) if (ac.AttributeId == attributeId)
			{
				returnValue = ac;
				break;
			}
			return returnValue;
		}
	}
}
