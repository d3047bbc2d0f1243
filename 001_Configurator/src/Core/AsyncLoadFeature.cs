/*
 * Holds a parameterless load delegate together with the product and feature names it serves, plus
 * an IAsyncResult field for the caller to fill once it starts the delegate asynchronously.
 */
using System;
using System.Windows;
using Configurator.Model;

namespace Configurator.Core
{
	/// <summary>Wrapper class for async load</summary>
	class AsyncLoadFeature
	{

        public CallLoadFeature CallLoad;
        public String m_ProductName;
        public String m_FeatureName;
        public IAsyncResult iaclf;

        public AsyncLoadFeature(CallLoadFeature _clf, String _prod, String _feat)
        {
            CallLoad = _clf;
            m_ProductName = _prod;
            m_FeatureName = _feat;
        }

        public delegate void CallLoadFeature();

	}
}
