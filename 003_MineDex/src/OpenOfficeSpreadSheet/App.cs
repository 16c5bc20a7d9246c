/*
 * Declares the application class, which adds no members to Application.
 */
using System.Windows;

namespace OpenOfficeSpreadSheet
{
    public class App : Application
    {
    }


}
