/*
 * Edits a working list of analysis models through three linked grids: organs, the stains of the
 * chosen organ, and the models of the chosen organ and stain. The constructor builds changeList
 * from the caller's models, and every grid is filled from changeList. The check handlers keep the
 * levels consistent: checking a lower row checks its parent, and unchecking a parent clears its
 * children. organToStain records the last stain shown for each organ, so choosing that organ again
 * reopens that stain's models.
 */
using CytoDetectViewer.core.model;
using System.Collections.Generic;
using System.Windows;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// AnalyzeModelDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AnalyzeModelDialog : Window
    {
        /// <summary>
        /// Working list that every grid is filled from and that GetResult returns. Removals and
        /// check changes are made here.
        /// </summary>
        private AnalyzeModelList changeList = new AnalyzeModelList();
        /// <summary>
        /// Maps an organ name to the stain last shown for it. An empty string means none yet, and
        /// the model grid is then cleared.
        /// </summary>
        private Dictionary<string, string> organToStain = new Dictionary<string, string>();
        public AnalyzeModelDialog(AnalyzeModelList analyzeModelList)
        {
            InitializeComponent();

            foreach (AnalyzeModel analyzeModel in analyzeModelList)
            {
                // Each row is a new AnalyzeModel built from the caller's model, so removing rows
                // here leaves the caller's list with all its entries.
                changeList.Add(new AnalyzeModel(analyzeModel));
            }

            OrganDataGrid.ItemsSource = changeList.GetOnlyOrganList();

            foreach (AnalyzeModel analyzeModel in analyzeModelList)
            {
                // Several models share an organ, so only the first one adds the key. As a result,
                // every organ in the initial list has an entry for DisplayStain_Click to look up.
                if (!organToStain.ContainsKey(analyzeModel.OrganName))
                {
                    organToStain.Add(analyzeModel.OrganName, string.Empty);
                }
            }
        }

        /// <summary>
        /// Checking a model also checks every row of its stain in the stain grid, so a checked
        /// model never sits under an unchecked stain. The row is the one whose box changed, which
        /// need not be the selected row.
        /// </summary>
        private void Ide_Checked(object sender, RoutedEventArgs e)
        {
            AnalyzeModel analyzeModel = (AnalyzeModel)((FrameworkElement)sender).DataContext;
            if (analyzeModel != null)
            {
                string stainName = analyzeModel.StainName;
                foreach (AnalyzeModel stainRow in StainDataGrid.ItemsSource)
                {
                    if (stainRow.StainName == stainName)
                    {
                        stainRow.StainCheck = true;
                    }
                }
            }
        }

        private void Ide_Unchecked(object sender, RoutedEventArgs e)
        {
        }


        private void Stain_Checked(object sender, RoutedEventArgs e)
        {
            // Works like Ide_Checked one level up: checking a stain checks the rows of its organ
            // in the organ grid.
            AnalyzeModel analyzeModel = (AnalyzeModel)((FrameworkElement)sender).DataContext;
            if (analyzeModel != null)
            {
                string organName = analyzeModel.OrganName;
                foreach (AnalyzeModel organRow in OrganDataGrid.ItemsSource)
                {
                    if (organRow.OrganName == organName)
                    {
                        organRow.OrganCheck = true;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecking a stain clears the model checks for that stain within its organ across the
        /// whole changeList, not only the rows shown.
        /// </summary>
        private void Stain_Unchecked(object sender, RoutedEventArgs e)
        {
            AnalyzeModel analyzeModel = (AnalyzeModel)((FrameworkElement)sender).DataContext;
            if (analyzeModel != null)
            {
                string stainName = analyzeModel.StainName;
                foreach (AnalyzeModel model in changeList)
                {
                    if (model.OrganName == analyzeModel.OrganName && model.StainName == stainName)
                    {
                        model.IdeCheck = false;
                    }
                }
            }
        }

        private void Organ_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Organ_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clears the stain and model checks of every model of this organ in changeList,
            // including stains and models not on screen.
            AnalyzeModel analyzeModel = (AnalyzeModel)((FrameworkElement)sender).DataContext;
            if (analyzeModel != null)
            {
                string organName = analyzeModel.OrganName;
                foreach (AnalyzeModel model in changeList)
                {
                    if (model.OrganName == organName)
                    {
                        model.StainCheck = false;
                        model.IdeCheck = false;
                    }
                }
            }
        }

        private void DisplayStain_Click(object sender, RoutedEventArgs e)
        {
            string organName = ((AnalyzeModel)((FrameworkElement)sender).DataContext).OrganName;

            // Refills the stain grid for the clicked organ, then restores the model grid from the
            // stain recorded for that organ.
            StainDataGrid.ItemsSource = changeList.GetSameStainAnalyzeModel(organName);

            string stainName = this.organToStain[organName];
            if (!string.IsNullOrEmpty(stainName))
            {
                IdeDataGrid.ItemsSource = changeList.GetAnalyzeModelInOrganAndStain(organName, stainName);

                // Selects the recorded stain's row so the stain grid shows which stain the model
                // grid belongs to. If several rows match, the last one stays selected.
                foreach (AnalyzeModel stainRow in StainDataGrid.ItemsSource)
                {
                    if (stainRow.StainName == stainName)
                    {
                        StainDataGrid.SelectedItem = stainRow;
                    }
                }
            }
            else
            {
                // No stain has been recorded for this organ yet, so the model grid is emptied
                // rather than left showing a previous organ's models.
                IdeDataGrid.ItemsSource = null;
            }
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the model of the button's row. The model grid is rebuilt from changeList
        /// because the removal is made there, not in the grid's source.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            AnalyzeModel analyzeModel = (AnalyzeModel)((FrameworkElement)sender).DataContext;

            changeList.Remove(analyzeModel);

            string organName = analyzeModel.OrganName;
            string stainName = analyzeModel.StainName;

            IdeDataGrid.ItemsSource = changeList.GetAnalyzeModelInOrganAndStain(organName, stainName);

            // Keeps the recorded stain in step, so reopening this organ shows the same model list,
            // now one row shorter.
            this.organToStain[organName] = stainName;
        }

        private void DisplayIde_Click(object sender, RoutedEventArgs e)
        {
            // Shows the models of the clicked stain row and records the stain, which
            // DisplayStain_Click reads when this organ is chosen again.
            AnalyzeModel analyzeModel = (AnalyzeModel)((FrameworkElement)sender).DataContext;
            string organName = analyzeModel.OrganName;
            string stainName = analyzeModel.StainName;

            IdeDataGrid.ItemsSource = changeList.GetAnalyzeModelInOrganAndStain(organName, stainName);

            this.organToStain[organName] = stainName;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult gives the value the caller gets back from ShowDialog. Close
            // then ends the dialog.
            DialogResult = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }


        /// <summary>
        /// Returns the working list itself, with its removals and check changes, whatever the
        /// dialog result was. The caller decides from ShowDialog's value whether to use it.
        /// </summary>
        public AnalyzeModelList GetResult()
        {
            return changeList;
        }

    }

}
