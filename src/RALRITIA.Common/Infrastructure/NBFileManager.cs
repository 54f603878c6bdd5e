/*
 * Scans a directory tree, hashes each file not matched by the exclude pattern with MD5, and
 * compares the result against an earlier file list to classify each file as new, updated,
 * unchanged or deleted. ScanFiles drives the work: it builds an entry per file, adds it to
 * newFiles, and asks FileCompare for its state. FileCompare removes each matched entry from
 * oldFiles, so whatever is left there afterwards is reported as deleted. Status and the counters
 * are reset at the start of each scan, and a caller can follow Progress against Total.
 */
using System;
using System.Collections.Generic;
using RALRITIA.Common.Domain;
using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;

namespace RALRITIA.Common.Infrastructure
{
	public class NBFileManager
	{
		#region members
		
		private NBFileStatusCollection m_status = new NBFileStatusCollection();
		
		public NBFileStatusCollection Status
		{
			get { return m_status; }
		}
		
		private int m_progress = 0;
		
		public int Progress
		{
			get { return m_progress; }
			set { m_progress = value; }
		}

		private int m_total;
		
		public int Total
		{
			get { return m_total; }
			set { m_total = value; }
		}

		private int m_newFiles = 0;
		public int NewFiles
		{
			get { return m_newFiles; }
			set { m_newFiles = value; }
		}
		
		private int m_updatedFiles = 0;
		
		public int UpdatedFiles
		{
			get { return m_updatedFiles; }
			set { m_updatedFiles = value; }
		}

		private int m_deletedFiles = 0;
		
		public int DeletedFiles
		{
			get { return m_deletedFiles; }
			set { m_deletedFiles = value; }
		}

		#endregion

		public void ScanFiles(string path, 
		                      string excludePattern, 
		                      NBFileList oldFiles, 
		                      NBFileList newFiles)
        {
        	// Resetting here lets one manager run repeated scans without counts piling up.
        	Status.Clear();
        	Progress = 0;
        	NewFiles = 0;
        	UpdatedFiles = 0;
        	DeletedFiles = 0;
        	
            // If the directory is missing, counters stay at zero and both lists are left
            // untouched.
            if (Directory.Exists(path))
            {
                string[] allFiles = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            	int lenPath = path.Length;
            	Regex exclude = new Regex(excludePattern, RegexOptions.IgnoreCase);
            	
            	// The extra one stands for the deleted-file pass, counted by the final Progress
            	// increment. For example, 10 files give a Total of 11. Excluded files still
            	// advance Progress.
            	Total = allFiles.Length + 1;
                foreach (string s in allFiles)
                {
                	// Strips the root to get a relative name: with a path of C:\data, the file
                	// C:\data\a\x.txt becomes \a\x.txt. The exclude regex and the old-list lookup
                	// both use this relative name.
                	string f = s.Substring(lenPath);
                	if (!exclude.IsMatch(f))
					{
	                    FileInfo info = new FileInfo(s);
	                    FileStream fs = new FileStream(s, FileMode.Open, FileAccess.Read);
	
	                    using (fs)
	                    {
                    		try
                    		{
			                    NBFile file = new NBFile();
			                    file.Filename = f;
			                    file.Size = info.Length;
			                    file.Checksum = CalculateMD5(fs);
			                    
			                    newFiles.Add(file);
			                    
			                    // Matched old entries are removed from oldFiles here, which is
			                    // what makes the deleted pass below correct.
			                    NBFileCompare cmp = FileCompare(file, oldFiles);
			                    file.State = cmp;
			                    
			                    Status.Add(new NBFileStatus() { Filename = file.Filename, Checksum = file.Checksum, State = cmp });
			                    
			                    // Unchanged files are recorded in Status but not counted.
			                    switch (cmp)
			                    {
			                    	case NBFileCompare.New:
			                    		NewFiles ++;
			                    		break;

			                    	case NBFileCompare.Updated:
			                    		UpdatedFiles ++;
			                    		break;
			                    }
                    		}
                    		finally
                    		{
	                    		fs.Close();
                    		}
	                    }
	            	}
                    Progress ++;
                }
                
                // Check for deleted files
                foreach (NBFile f in oldFiles)
                {
					// Entries already marked Deleted by an earlier scan are skipped, so they are
					// not reported again and are dropped from newFiles.
					if (f.State != NBFileCompare.Deleted)
					{
                    	Status.Add(new NBFileStatus() { Filename = f.Filename, Checksum = f.Checksum, State = NBFileCompare.Deleted });
						DeletedFiles ++;
                    	
						f.State = NBFileCompare.Deleted;
                    	// The entry is carried into newFiles marked Deleted, so the next scan
                    	// recognizes it as already deleted.
                    	newFiles.Add(f);
					}                    
                }
				Progress ++;
            }
        }

        /// <summary>
        /// Returns New when no old entry has this name, Unchanged when both checksum and size
        /// match, and Updated otherwise.
        /// </summary>
        NBFileCompare FileCompare(NBFile file, NBFileList oldFiles)
        {
            NBFileCompare state = NBFileCompare.New;
            NBFile old = oldFiles.GetFile(file.Filename);

            if (old != null)
            {
                if (old.Checksum == file.Checksum && old.Size == file.Size)
                    state = NBFileCompare.Unchanged;
                else
                    state = NBFileCompare.Updated;

                oldFiles.Remove(old);
            }

            return state;
        }

        /// <summary>
        /// Returns true when the filename starts with any listed prefix, ignoring case, and false
        /// for an empty list.
        /// </summary>
        bool IsFileExcluded(string filename, List<string> excludedPaths)
        {
            bool excluded = false;

            foreach (string path in excludedPaths)
            {
                if (filename.StartsWith(path, StringComparison.CurrentCultureIgnoreCase))
                {
                    excluded = true;
                    break;
                }
            }

            return excluded;
        }

        string CalculateMD5(FileStream fs)
        {
            String res = "";

            MD5 md5 = new MD5CryptoServiceProvider();

            byte[] buffer = new byte[2048];
            int count;

            do
            {
                // Reads in 2048-byte chunks and stops at the first read shorter than the buffer.
                count = fs.Read(buffer, 0, 2048);
                md5.TransformBlock(buffer, 0, count, buffer, 0);
            }
            while (count == 2048);

            md5.TransformFinalBlock(buffer, 0, 0);

            // Each byte becomes two uppercase hex digits (for example, 0x0A becomes "0A"), so the
            // 16-byte hash yields 32 characters.
            foreach (byte b in md5.Hash)
                res += String.Format("{0:X2}", b);

            return res;
        }
	}
}
