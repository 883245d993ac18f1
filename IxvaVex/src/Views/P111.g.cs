#pragma warning disable 1591

namespace IxvaVex.Views {
    
    
    /// <summary>
    /// P111
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class P111 : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #line 44 "..\..\..\Views\P111.xaml"
        internal System.Windows.Controls.StackPanel RightStackPanel;
        
        #line default
        #line hidden
        
        #line 61 "..\..\..\Views\P111.xaml"
        internal System.Windows.Controls.ScrollViewer mainScrollViewer;
        
        #line default
        #line hidden
        
        #line 64 "..\..\..\Views\P111.xaml"
        internal System.Windows.Controls.TabControl tabControl;
        
        #line default
        #line hidden
        
        #line 70 "..\..\..\Views\P111.xaml"
        internal System.Windows.Controls.TabItem outputsTabItem;
        
        #line default
        #line hidden
        
        #line 189 "..\..\..\Views\P111.xaml"
        internal Telerik.Windows.Controls.RadNumericUpDown MaxCurrentBox;
        
        #line default
        #line hidden
        
        #line 200 "..\..\..\Views\P111.xaml"
        internal Telerik.Windows.Controls.RadSlider maxCurrentSlider;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/IxvaVex;component/views/p111.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Views\P111.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.RightStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 2:
            this.mainScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 3:
            this.tabControl = ((System.Windows.Controls.TabControl)(target));
            
            #line 64 "..\..\..\Views\P111.xaml"
            this.tabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.tabControl_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 66 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TabItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ControlMouseEnter);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 132 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.Image)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ControlMouseEnter);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 133 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TabItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ControlMouseEnter);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 145 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TabItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ControlMouseEnter);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 166 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.DataGrid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ControlMouseEnter);
            
            #line default
            #line hidden
            return;
            case 13:
            this.outputsTabItem = ((System.Windows.Controls.TabItem)(target));
            return;
            case 14:
            
            #line 188 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TabItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ControlMouseEnter);
            
            #line default
            #line hidden
            return;
            case 15:
            this.MaxCurrentBox = ((Telerik.Windows.Controls.RadNumericUpDown)(target));
            return;
            case 16:
            this.maxCurrentSlider = ((Telerik.Windows.Controls.RadSlider)(target));
            return;
            case 17:
            
            #line 211 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.StopButton_Click);
            
            #line default
            #line hidden
            return;
            case 18:
            
            #line 213 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LoadProgramButton_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 9:
            
            #line 174 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.TextBox_PreviewTextInput);
            
            #line default
            #line hidden
            break;
            case 10:
            
            #line 178 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.TextBox_PreviewTextInput);
            
            #line default
            #line hidden
            break;
            case 11:
            
            #line 182 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.TextBox_PreviewTextInput);
            
            #line default
            #line hidden
            break;
            case 12:
            
            #line 243 "..\..\..\Views\P111.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.TextBox_PreviewTextInput);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
