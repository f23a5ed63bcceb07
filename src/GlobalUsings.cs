// Usings that the program's files rely on without naming them.
global using System.ComponentModel;
global using System.Net;
global using System.Reactive;
global using System.Reactive.Linq;
global using System.Windows;
global using System.Windows.Controls;
global using System.Windows.Data;
global using System.Xml.Serialization;
global using ReactiveUI;
global using ReactiveUI.Fody.Helpers;
