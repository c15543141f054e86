using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Builds the work list that turns the old tree into the new one.
/// </summary>
public static class HashVersionComparator
{
    /// <summary>
    /// old => new
    /// When a file doesn't exist anymore, new = null
    /// When a file is new, old = null
    /// </summary>
    public static List<UpdateTask> GetUpdateTasks(HashFile oldHashFile, HashFile newHashFile)
    {
        List<UpdateTask> tasks = new List<UpdateTask>();

        // One of the hashes doesn't exist
        if (oldHashFile == null)
        {
            tasks.Add(new UpdateTask()
            {
                Work = UpdateTask.Works.Download,
                Path = newHashFile.GetPath(),
                IsDirectory = newHashFile is HashDirectory,
            });

            return tasks;
        }

        if (newHashFile == null)
        {
            tasks.Add(new UpdateTask()
            {
                Work = UpdateTask.Works.Delete,
                Path = oldHashFile.GetPath(),
                IsDirectory = oldHashFile is HashDirectory,
            });

            return tasks;
        }

        // Shortcut if they are the same and of one kind (an empty file and an empty folder hash alike)
        if (oldHashFile.Hash.SequenceEqual(newHashFile.Hash) && (oldHashFile is HashDirectory) == (newHashFile is HashDirectory))
        {
            return tasks;
        }

        var oldAsDir = oldHashFile as HashDirectory;
        var newAsDir = newHashFile as HashDirectory;

        // If one is a directory and the other not
        if (oldAsDir != null && newAsDir == null || oldAsDir == null && newAsDir != null)
        {
            // Delete the old
            tasks.Add(new UpdateTask()
            {
                Work = UpdateTask.Works.Delete,
                Path = oldHashFile.GetPath(),
                IsDirectory = oldAsDir != null,
            });

            // Download the new
            tasks.Add(new UpdateTask()
            {
                Work = UpdateTask.Works.Download,
                Path = newHashFile.GetPath(),
                IsDirectory = newAsDir != null,
            });

            return tasks;
        }

        // If they are both files with different names and contents

        if (oldAsDir == null && newAsDir == null)
        {
            tasks.Add(new UpdateTask()
            {
                Work = UpdateTask.Works.Update,
                Path = oldHashFile.GetPath(),
                IsDirectory = false,
            });

            return tasks;
        }

        var oldChildren = oldAsDir.Children;
        var newChildren = newAsDir.Children;

        // Compare each with new as reference => may add update tasks
        foreach (var newFile in newChildren)
        {
            // Names are matched exactly and the lookup is linear, so the comparison is quadratic
            // in the number of children.
            var correspondingOldFile = oldChildren.FirstOrDefault(candidate => candidate.Name == newFile.Name);

            tasks.AddRange(GetUpdateTasks(correspondingOldFile, newFile));
        }

        // Compare each with old as reference => may add older file
        foreach (var oldFile in oldChildren)
        {
            var correspondingNewFile = newChildren.FirstOrDefault(candidate => candidate.Name == oldFile.Name);

            if (correspondingNewFile == null)
            {
                tasks.Add(new UpdateTask()
                {
                    Work = UpdateTask.Works.Delete,
                    Path = oldFile.GetPath(),
                    IsDirectory = oldFile is HashDirectory,
                });
            }
        }

        return tasks;
    }
}
