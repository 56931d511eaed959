/*
 * Pairs a presentation Project with the file name it belongs to.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.CommonClient
{
    public class PresentationFileInfo
    {
        public string FileName { get; set; }
        public Project Presentation { get; set; }

        public PresentationFileInfo(string fileName, Project presentation)
        {
            FileName = fileName;
            Presentation = presentation;
        }
    }
}
